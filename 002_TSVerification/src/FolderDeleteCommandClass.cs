/*
 * Removes the entry passed as the command parameter from the view model's folder list, then
 * recomputes every remaining entry's Status. All entries are first reset to 0, then each pair is
 * compared ignoring case and trailing backslashes, and an entry lying strictly inside another
 * listed folder gets Status 1. When the list becomes empty, IsFolderList is cleared.
 */
using System;
using System.Windows.Input;

namespace TSVerification;
public class FolderDeleteCommandClass : ICommand
{
    private MainWindowViewModel vm;
    public bool CanExecute(object parameter)
    {
        return true;
    }
    public event EventHandler CanExecuteChanged;
    public FolderDeleteCommandClass(MainWindowViewModel viewmodel)
    {
        vm = viewmodel;
    }
    public void Execute(object parameter)
    {
        vm.FolderList.Remove((FolderListClass)parameter);
        if (vm.FolderList.Count == 0)
        {
            vm.IsFolderList = false;
        }
        for (int i = 0; i < vm.FolderList.Count; i++)
        {
            vm.FolderList[i].Status = 0;
        }
        if (vm.FolderList.Count > 0)
        {
            for (int j = 1; j < vm.FolderList.Count; j++)
            {
                for (int k = 0; k < j; k++)
                {
                    string strFolder;
                    string strFolderCheck;
                    strFolder = vm.FolderList[j].Name.ToLower();
                    strFolder = strFolder.TrimEnd(new char[] { '\\' });
                    strFolderCheck = vm.FolderList[k].Name.ToLower();
                    strFolderCheck = strFolderCheck.TrimEnd(new char[] { '\\' });
                    // The appended backslash keeps sibling prefixes apart: "c:\a\b" starts with
                    // "c:\a\" and gets flagged, while "c:\ab" does not.
                    if (strFolder.Length > strFolderCheck.Length && strFolder.StartsWith(strFolderCheck + "\\"))
                    {
                        vm.FolderList[j].Status = 1;
                    }
                    if (strFolderCheck.Length > strFolder.Length && strFolderCheck.StartsWith(strFolder + "\\"))
                    {
                        vm.FolderList[k].Status = 1;
                    }
                }
            }
        }
    }
}
