/*
 * Maps items between a master list and a target list, both directions.
 */
namespace RentaZa.DAQami.Helpers 
{
    public interface IListItemConverter
    {
        object Convert(object masterListItem);
        object ConvertBack(object targetListItem);
    }
}
