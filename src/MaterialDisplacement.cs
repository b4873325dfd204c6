/*
 * Scrolls the renderer's main texture vertically each frame at _speed offset units per second.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class MaterialDisplacement : MonoBehaviour
{
    [SerializeField] private float _speed = 2.0f;

    private MeshRenderer _meshRenderer;

    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    private void Update()
    {
        var y = _meshRenderer.material.mainTextureOffset.y + _speed * Time.deltaTime;
        
        // Wraps the offset so it stays small. For example, 9.98 plus 0.04 gives 10.02, which is
        // stored as 0.02.
        if (y >= 10.0f)
        {
            y -= 10;
        }
        
        _meshRenderer.material.mainTextureOffset = Vector2.up * y;
    }
}
