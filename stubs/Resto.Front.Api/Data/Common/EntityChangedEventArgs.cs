// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
namespace Resto.Front.Api.Data.Common
{
    /// <summary>
    /// An entity that has changed (<see cref="INotificationService.OrderChanged"/>).
    /// </summary>
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}
