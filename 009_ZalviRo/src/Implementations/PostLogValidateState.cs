/*
 * Results returned by GetPostState, where IsValid means every check passed.
 */
namespace ZalviRo.Implementations
{
    public enum PostLogValidateState
    {
        Internet_Connection_Down = 0,
        Tenant_Id_Unavailable,
        HddFile_Unavailable,
        No_File_Exists,
        Hddfile_SearchDelay,
        IsValid,
        No_Data_Exists
    }
}
