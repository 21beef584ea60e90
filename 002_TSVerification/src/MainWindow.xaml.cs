/*
 * Runs the main window. It gathers folders into the view model's list by drag-and-drop or a
 * multi-select folder browser, with the total held under m_iMaxNumberFolderList. Settings live in
 * an XML file under the roaming application-data folder: they are read on load and written before
 * each verification run and after the settings dialog. Verification opens a modal
 * VerificationWindow with either the Status 0 folders or a chosen CSV file. The HM_Menu panel
 * closes whenever another action starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace TSVerification;
public partial class MainWindow : Window
{
    /// <summary>
    /// Private SystemParameters field found by reflection; it stays null when the runtime has no
    /// such field, and alignment is then left alone.
    /// </summary>
    private static readonly FieldInfo _menuDropAlignmentField;
    /// <summary>
    /// Runs once before MainWindow is first used. It applies the alignment at once and again on
    /// every system parameter change, because the user setting can flip while the program runs.
    /// </summary>
    static MainWindow()
    {
        _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
        EnsureStandardPopupAlignment();
        SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
    }
    private static void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        EnsureStandardPopupAlignment();
    }
    private static void EnsureStandardPopupAlignment()
    {
        // A true MenuDropAlignment means menus drop right-aligned; writing false into the backing
        // field makes popups open left-aligned.
        if (SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
        {
            _menuDropAlignmentField.SetValue(null, false);
        }
    }
    /// <summary>
    /// Both names begin with backslashes because they are appended directly: the application-data
    /// path plus the first gives the settings folder, and that plus the second gives the XML file.
    /// </summary>
    const string c_strIniFileFolder = @"\\lanvano-office-applications";
    const string c_strIniFileName = @"\\TSVerification.xml";
    public bool m_bHM_Menu;
    public string m_strCSVFolder = "";
    public string m_strSettingsFolder = "";
    private static XmlSerializer s_SettingsWriter;
    /// <summary>
    /// These defaults stay in force when no settings file is read. The first is handed to each
    /// VerificationWindow; the second is the cap enforced by CheckFolder.
    /// </summary>
    public int m_iMaxNumberVerificationFiles = 36000;
    public int m_iMaxNumberFolderList = 100;
    public SkyViewCOMLib.SkyViewControl m_pSky;
    public MainWindow()
    {
        InitializeComponent();
    }
    private void EnableDragDrop(System.Windows.Controls.Control control)
    {
        control.AllowDrop = true;
        control.PreviewDragOver += (s, e) =>
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        };
        control.PreviewDrop += (s, e) =>
        {
            string[] strFolders;
            strFolders = (string[])e.Data.GetData(DataFormats.FileDrop);
            try
            {
                MainWindowViewModel vm;
                List<string> listFolders;
                int c;
                vm = (MainWindowViewModel)DataContext;
                listFolders = new List<string>();
                foreach (string s1 in strFolders)
                {
                    if (((File.GetAttributes(s1) & FileAttributes.Directory) == FileAttributes.Directory))
                    {
                        listFolders.Add(s1);
                    }
                }
                c = listFolders.Count;
                if (CheckFolder(c))
                {
                    for (int i = 0; i < c; i++)
                    {
                        vm.FolderAdd(listFolders[i]);
                    }
                }
            }
            catch
            {
            }
        };
    }
    /// <summary>
    /// Makes the main grid accept shell file drops. Drag-over shows a copy cursor only when
    /// file-drop data is present. On drop, only directories are kept, the whole batch is checked
    /// against the cap, and each one goes through FolderAdd, which silently skips duplicates.
    /// </summary>
    private void EnableDragDrop(System.Windows.Controls.Grid control)
    {
        control.AllowDrop = true;
        control.PreviewDragOver += (s, e) =>
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        };
        control.PreviewDrop += (s, e) =>
        {
            string[] strFolders;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                strFolders = (string[])e.Data.GetData(DataFormats.FileDrop);
                try
                {
                    MainWindowViewModel vm;
                    List<string> listFolders;
                    int c;
                    vm = (MainWindowViewModel)DataContext;
                    listFolders = new List<string>();
                    foreach (string s1 in strFolders)
                    {
                        // A path that cannot be read throws here, and the empty catch abandons the
                        // drop; nothing has been added yet because adding happens after this loop.
                        if (((File.GetAttributes(s1) & FileAttributes.Directory) == FileAttributes.Directory))
                        {
                            listFolders.Add(s1);
                        }
                    }
                    c = listFolders.Count;
                    // The cap check is all-or-nothing and counts duplicates too: with 98 listed, a
                    // cap of 100 and 3 dropped folders, none are added.
                    if (CheckFolder(c))
                    {
                        for (int i = 0; i < c; i++)
                        {
                            vm.FolderAdd(listFolders[i]);
                        }
                    }
                }
                catch
                {
                }
            }
        };
    }
    /// <summary>
    /// Starts from the Documents folder and an empty list, then overlays the saved values. Any
    /// exception, such as no file on first run or malformed XML, is swallowed and leaves whatever
    /// was assigned before it.
    /// </summary>
    private void ReadSettings()
    {
        var serializer = new XmlSerializer(typeof(Settings));
        m_strCSVFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        ((MainWindowViewModel)DataContext).FolderList.Clear();
        try
        {
            using (var sr = new StreamReader(m_strSettingsFolder + c_strIniFileName, System.Text.Encoding.UTF8))
            {
                Settings setting;
                setting = (Settings)serializer.Deserialize(sr);
                if (setting.strCSVFolder != null)
                {
                    m_strCSVFolder = setting.strCSVFolder;
                }
                m_iMaxNumberVerificationFiles = setting.iMaxNumberVerificationFiles;
                m_iMaxNumberFolderList = setting.iMaxNumberFolderList;
                // FolderAdd works each saved folder's status out again.
                foreach (FolderListClass folder in setting.VerificationFolders)
                {
                    ((MainWindowViewModel)DataContext).FolderAdd(folder.Name);
                }
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Status is excluded from the XML through the override because FolderAdd recomputes it on
    /// load. The file is overwritten rather than appended, and a failed save is silently ignored.
    /// </summary>
    private void WriteSettings()
    {
        var setting = new Settings();
        var vm = (MainWindowViewModel)DataContext;
        var overrides = new XmlAttributeOverrides();
        overrides.Add(typeof(FolderListClass), "Status", new XmlAttributes { XmlIgnore = true });
        // A serializer built with overrides is not cached by the framework, so it is built once.
        var serializer = s_SettingsWriter ??= new XmlSerializer(typeof(Settings), overrides);
        try
        {
            using (var sw = new StreamWriter(m_strSettingsFolder + c_strIniFileName, false, System.Text.Encoding.UTF8))
            {
                setting.strCSVFolder = m_strCSVFolder;
                setting.VerificationFolders = new System.Collections.ArrayList();
                // Entries are copied in list order, so reading the settings back restores the same
                // order.
                for (int i = 0; i < vm.FolderList.Count; i++)
                {
                    setting.VerificationFolders.Add(vm.FolderList[i]);
                }
                setting.iMaxNumberVerificationFiles = m_iMaxNumberVerificationFiles;
                setting.iMaxNumberFolderList = m_iMaxNumberFolderList;
                serializer.Serialize(sw, setting);
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// The settings folder must be set before ReadSettings runs. The grid is made focusable so that
    /// clicks on empty space can take focus from other controls; see OnMouseDown.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        EnableDragDrop(this.Grid_Main);
        m_strSettingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + c_strIniFileFolder;
        if (!Directory.Exists(m_strSettingsFolder))
        {
            // A failed CreateDirectory is ignored; the later read and write then fail quietly
            // inside their own catches.
            try
            {
                Directory.CreateDirectory(m_strSettingsFolder);
            }
            catch
            {
            }
        }
        ReadSettings();
        HM_Menu(false);
        this.Grid_Main.Focusable = true;
        this.Grid_Main.FocusVisualStyle = null;
        this.Grid_Main.MouseDown += OnMouseDown;
        m_pSky = new SkyViewCOMLib.SkyViewControl();
    }
    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
    }
    /// <summary>
    /// Returns true when the new folders fit under the cap. With a cap of 100 and 95 listed, adding
    /// 5 reaches exactly 100 and is allowed, while adding 6 shows the limit message and returns
    /// false.
    /// </summary>
    private bool CheckFolder(int iFolderListCount)
    {
        if (((MainWindowViewModel)DataContext).FolderList.Count + iFolderListCount > m_iMaxNumberFolderList)
        {
            // "{0:#,0}" adds thousands separators, so 36000 shows as "36,000".
            var strMessage = String.Format("{0:#,0}", m_iMaxNumberFolderList);
            var mw = new MessageWindow("検証対象フォルダーリストに追加できる上限は" + strMessage + "フォルダーです。") { Owner = this };
            mw.ShowDialog();
            return false;
        }
        else
        {
            return true;
        }
    }
    /// <summary>
    /// Shows the multi-select browser owned by the button's window. When the sender sits in no
    /// window, the result is treated as None and nothing is added. On OK the selection passes the
    /// same all-or-nothing cap check; on cancel focus goes back to the browse button.
    /// </summary>
    private void Button_FolderBrowse_Click(object sender, RoutedEventArgs e)
    {
        DialogResult dlgRet;
        var fb = new FolderBrowserDialog();
        if (m_bHM_Menu)
        {
            HM_Menu(false);
        }
        fb.Title = "フォルダーを選択してください";
        fb.IsMultiSelect = true;
        if (sender is DependencyObject dpo)
        {
            var window = Window.GetWindow(dpo);
            if (window != null)
            {
                dlgRet = fb.ShowDialog(window);
            }
            else
            {
                dlgRet = TSVerification.DialogResult.None;
            }
        }
        else
        {
            dlgRet = fb.ShowDialog(IntPtr.Zero);
        }
        if (dlgRet == TSVerification.DialogResult.OK)
        {
            MainWindowViewModel vm;
            int c;
            vm = (MainWindowViewModel)DataContext;
            c = fb.SelectedPathList.Count;
            if (CheckFolder(c))
            {
                for (int i = 0; i < c; i++)
                {
                    vm.FolderAdd(fb.SelectedPathList[i]);
                }
                fb.SelectedPathList.Clear();
            }
        }
        else
        {
            Button_FolderBrowse.Focus();
        }
        fb = null;
    }
    /// <summary>
    /// Saves the settings first, then hands only Status 0 folders to the verification window. For
    /// the list "c:\a", "c:\a\b", only "c:\a" is passed.
    /// </summary>
    private void Button_Verify_Click(object sender, RoutedEventArgs e)
    {
        int i;
        if (m_bHM_Menu)
        {
            HM_Menu(false);
        }
        WriteSettings();
        var vw = new VerificationWindow();
        var vm = (MainWindowViewModel)DataContext;
        for (i = 0; i < vm.FolderList.Count; i++)
        {
            if (vm.FolderList[i].Status == 0)
            {
                vw.m_listFolders.Add(vm.FolderList[i].Name);
            }
        }
        vw.m_strCSVFolder = m_strCSVFolder;
        vw.m_iMaxNumberVerificationFiles = m_iMaxNumberVerificationFiles;
        // The single COM control created in Window_Loaded is shared by every verification window.
        vw.m_pSky = m_pSky;
        vw.Owner = this;
        // ShowDialog blocks, so Close runs only after the verification window has closed.
        vw.m_dl.Open();
        vw.ShowDialog();
        vw.m_dl.Close();
    }
    /// <summary>
    /// Visibility and m_bHM_Menu always change together, so the other handlers can trust the flag
    /// when they close the panel.
    /// </summary>
    private void HM_Menu(bool bOn)
    {
        if (bOn)
        {
            Rectangle_HM_Menu.Visibility = Visibility.Visible;
            Border_HM_Menu.Visibility = Visibility.Visible;
            m_bHM_Menu = true;
        }
        else
        {
            Rectangle_HM_Menu.Visibility = Visibility.Collapsed;
            Border_HM_Menu.Visibility = Visibility.Collapsed;
            m_bHM_Menu = false;
        }
    }
    private void Button_HM_Menu_Click(object sender, RoutedEventArgs e)
    {
        if (m_bHM_Menu)
        {
            HM_Menu(false);
        }
        else
        {
            HM_Menu(true);
        }
    }
    /// <summary>
    /// Only the CSV folder is edited here, and it is saved only when the dialog reports OK.
    /// </summary>
    private void Button_Settings_Click(object sender, RoutedEventArgs e)
    {
        SettingsWindow sw;
        sw = new SettingsWindow();
        if (m_bHM_Menu)
        {
            HM_Menu(false);
        }
        var vm = (MainWindowViewModel)DataContext;
        sw.m_strCSVFolder = m_strCSVFolder;
        sw.Owner = this;
        sw.ShowDialog();
        if (sw.m_bOK)
        {
            m_strCSVFolder = sw.m_strCSVFolder;
            WriteSettings();
        }
    }
    private void Button_Version_Click(object sender, RoutedEventArgs e)
    {
        var vw = new VersionInfoWindow();
        if (m_bHM_Menu)
        {
            HM_Menu(false);
        }
        vw.Owner = this;
        vw.ShowDialog();
    }
    /// <summary>
    /// A click on empty grid space pulls focus off other controls and closes the panel.
    /// </summary>
    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        Grid_Main.Focus();
        if (m_bHM_Menu)
        {
            HM_Menu(false);
        }
    }
    /// <summary>
    /// A cancelled file dialog returns before the panel is touched. Otherwise this opens the
    /// verification window with the chosen CSV file instead of the folder list.
    /// </summary>
    private void Button_CSVBrowse_Click(object sender, RoutedEventArgs e)
    {
        VerificationWindow vw;
        var fd = new Microsoft.Win32.OpenFileDialog();
        fd.Filter = "csvファイル|*.csv|すべてのファイル|*.*";
        if (fd.ShowDialog() == false)
        {
            return;
        }
        if (m_bHM_Menu)
        {
            HM_Menu(false);
        }
        WriteSettings();
        vw = new VerificationWindow();
        vw.m_strCSVFile = fd.FileName;
        vw.m_strCSVFolder = m_strCSVFolder;
        vw.m_iMaxNumberVerificationFiles = m_iMaxNumberVerificationFiles;
        vw.m_pSky = m_pSky;
        vw.Owner = this;
        vw.m_dl.Open();
        vw.ShowDialog();
        vw.m_dl.Close();
    }
}
