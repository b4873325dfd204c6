using System.Collections.Generic;

public static class DetailingObjectsHandler
{
    public static List<DetailingObject> _objects = new List<DetailingObject>();

    public static void AddObject(DetailingObject detailingObject)
    {
        _objects.Add(detailingObject);
    }

    /// <summary>
    /// Shows or hides every registered object. The list is static, so it is shared across scenes;
    /// objects destroyed with an earlier scene are dropped from it first.
    /// </summary>
    public static void UpdateDetailingObjects(bool value)
    {
        _objects.RemoveAll(detailingObject => detailingObject == null);
        foreach (var detailingObject in _objects)
        {
            detailingObject.gameObject.SetActive(value);
        }
    }
}
