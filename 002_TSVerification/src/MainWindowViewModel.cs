/*
 * Backs the main window with a bindable folder list, its IsFolderList and IsCSV flags, and the
 * delete command. FolderAdd is the way folders enter the list: it rejects duplicates and keeps
 * every Status consistent, while FolderDeleteCommandClass recomputes the statuses after a removal.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TSVerification;
public class MainWindowViewModel : INotifyPropertyChanged
{
    private static readonly PropertyChangedEventArgs IsFolderListPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(IsFolderList));
    private static readonly PropertyChangedEventArgs IsCSVPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(IsCSV));
    public event PropertyChangedEventHandler PropertyChanged;
    public FolderDeleteCommandClass FolderDeleteCommand { get; private set; }
    private bool _IsFolderList;
    private bool _IsCSV;
    public bool IsFolderList
    {
        get { return _IsFolderList; }
        set
        {
            if (_IsFolderList == value) return;
            _IsFolderList = value;
            PropertyChanged?.Invoke(this, IsFolderListPropertyChangedEventArgs);
        }
    }
    public bool IsCSV
    {
        get { return _IsCSV; }
        set
        {
            if (_IsCSV == value) return;
            _IsCSV = value;
            PropertyChanged?.Invoke(this, IsCSVPropertyChangedEventArgs);
        }
    }
    /// <summary>
    /// Comparisons ignore case and trailing backslashes, and a duplicate returns false without any
    /// change. Otherwise the new entry gets Status 1 if it lies under a listed folder, and any
    /// listed folder lying under it is set to 1. With "C:\Data" listed, adding "c:\data\x\" trims
    /// to "c:\data\x", which starts with "c:\data\", so its status is 1.
    /// </summary>
    public bool FolderAdd(string strFolder)
    {
        bool bFind;
        int status;
        string strFolderAdd;
        bFind = false;
        status = 0;
        strFolderAdd = strFolder.ToLower();
        for (int i = 0; i < FolderList.Count; i++)
        {
            string strFolderCheck;
            strFolderCheck = FolderList[i].Name.ToLower();
            // Trailing backslashes are ignored, so "c:\a" and "c:\a\" count as the same folder.
            if (strFolderAdd.TrimEnd(new char[] { '\\' }) == strFolderCheck.TrimEnd(new char[] { '\\' }))
            {
                bFind = true;
            }
        }
        if (bFind)
        {
            return false;
        }
        else
        {
            strFolderAdd = strFolderAdd.TrimEnd(new char[] { '\\' });
            for (int i = 0; i < FolderList.Count; i++)
            {
                string strFolderCheck;
                strFolderCheck = FolderList[i].Name.ToLower();
                strFolderCheck = strFolderCheck.TrimEnd(new char[] { '\\' });
                if (strFolderAdd.Length > strFolderCheck.Length && strFolderAdd.StartsWith(strFolderCheck + "\\"))
                {
                    status = 1;
                }
                if (strFolderCheck.Length > strFolderAdd.Length && strFolderCheck.StartsWith(strFolderAdd + "\\"))
                {
                    FolderList[i].Status = 1;
                }
            }
            var folder = new FolderListClass();
            // Name keeps the caller's original text, with case and any trailing backslash intact;
            // only the comparisons normalise it.
            folder.Name = strFolder;
            folder.Status = status;
            FolderList.Add(folder);
            IsFolderList = true;
            return true;
        }
    }
    public ObservableCollection<FolderListClass> FolderList { get; set; } = new ObservableCollection<FolderListClass>();
    public MainWindowViewModel()
    {
        // The command keeps this view model so it can change FolderList and IsFolderList.
        FolderDeleteCommand = new FolderDeleteCommandClass(this);
    }
}
