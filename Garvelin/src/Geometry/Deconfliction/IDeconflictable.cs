using Garvelin.Shapes;

namespace Garvelin.Geometry.Deconfliction
{
    /// <summary>
    /// Define an interface for objects that can be deconflicted
    /// </summary>
    public interface IDeconflictable
    {
        /// <summary>
        /// Only getters are required, so implementers may compute Shape on demand.
        /// </summary>
        Polygon Shape { get; }
        int Weight { get; }
    }
}
