/*
 * Declares one method, GetPCItems, whose result is returned as an untyped object.
 */
namespace PCInformation
{
    public interface IPCItemsInfo
    {
        object GetPCItems();
    }
}
