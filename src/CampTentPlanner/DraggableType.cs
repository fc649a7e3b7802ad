/*
 * Lists three kinds of draggable object: tents, people and site items.
 */
namespace CampTentPlanner
{
    public enum DraggableType
    {
        Tent,
        Person,
        SiteItem
    }
}
