/*
 * Shows a floating name above a character, moves it there every frame and turns it toward the
 * camera. SetCharacter must run before the first Update, which reads the character and camera.
 */
using UnityEngine;

namespace NorsaVio.Gameplay
{
    [RequireComponent(typeof(TextMesh))]
    public class CharacterLabel : MonoBehaviour
    {
        [SerializeField] private TextMesh _label;

        private float _offset;
        private CharController _character;
        private OrbitCamera _camera;

        public void SetCharacter(CharController character, OrbitCamera camera, string name)
        {
            _camera = camera;
            _character = character;
            _label.text = name;
            var col = character.GetComponent<CapsuleCollider>();
            
            if (col)
                _offset = col.height + .2f;
        }

        private void Update()
        {
            // The label is not parented to the character, so it copies the position every frame.
            var position = _character.transform.position;
            position.y += _offset; 
            transform.position = position;
            
            // Points the text's forward away from the camera, which suits TextMesh, whose readable
            // side faces along negative forward.
            transform.forward = transform.position - _camera.transform.position;
        }
    }
}
