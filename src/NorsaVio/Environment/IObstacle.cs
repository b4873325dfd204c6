namespace NorsaVio.Environment
{
    /// <summary>
    /// Marks what a character bumps into and backs away from.
    /// </summary>
    public interface IObstacle
    {
    }
}
