using GameLogic.Stats;
using GameLogic.Ranking;
using GameLogic.Ranking.Data;
using GameLogic.WebService.Model;

namespace GameLogic.Interfaces
{
    /// <summary>
    /// Marks an object that can be copied to another of its saame kind.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ICopyable<T>
    {
        /// <summary>
        /// Copies this object's state into an existing instance, so callers can reuse it without
        /// allocating.
        /// </summary>
        void CopyTo(T other);
    }
}
