/*
 * Holds one bindable folder entry. Name is the path, and Status is 0 for a folder that gets
 * verified or 1 for one nested under another listed folder. Setters raise PropertyChanged only on
 * a real change.
 */
using System.ComponentModel;

namespace TSVerification;
public class FolderListClass : INotifyPropertyChanged
{
    /// <summary>
    /// The cached event args are reused on every notification instead of being allocated per
    /// change.
    /// </summary>
    private static readonly PropertyChangedEventArgs NamePropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(Name));
    private static readonly PropertyChangedEventArgs StatusPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(Status));
    public event PropertyChangedEventHandler PropertyChanged;
    private string _Name;
    private int _Status;
    public string Name
    {
        get { return _Name; }
        set
        {
            if (_Name == value) return;
            _Name = value;
            PropertyChanged?.Invoke(this, NamePropertyChangedEventArgs);
        }
    }
    public int Status
    {
        get { return _Status; }
        set
        {
            if (_Status == value) return;
            _Status = value;
            PropertyChanged?.Invoke(this, StatusPropertyChangedEventArgs);
        }
    }
}
