using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Reflection;

namespace TSVerification
{
    /// <summary>
    /// VersionInfoWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionInfoWindow : Window
    {
        public VersionInfoWindow()
        {
            InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// ロード
        /// </summary>
        private void Window_VersionInfo_Loaded(object sender, RoutedEventArgs e)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // D3 pads the build number to three digits, so version 1.2.7 shows as "Ver 1.2.007";
            // the revision number is not shown.
            string strBuild = String.Format("{0:D3}", version.Build);

            //バージョンとコピーライト記載
            Label_Version.Content = "Ver " + version.Major.ToString() + "." + version.Minor.ToString() + "." + strBuild
                                          + " : Copyright \u00A9 2020 Example Works Inc. All Rights Reserved.";
        }

        #endregion
    }
}
