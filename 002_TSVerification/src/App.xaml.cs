/*
 * Starts the WPF application only when the first command-line argument matches a fixed launch
 * token, and keeps one instance at a time through a named semaphore.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

using System.Windows.Threading;

namespace TSVerification
{
    // Interaction logic for App.xaml
    public partial class App : System.Windows.Application
    {
        [STAThread()]
        public static void Main(string[] args)
        {
 
            if (args.Count() == 0)
            {
                return;
            }
            //引数が起動文字列でない場合は終了
            //起動文字列確認
            string strHyphen = "-";
            int iOh = 24;
            int i580 = 580;

            // The token is two hyphens, "Oh", then 24 and 580 as text, joined without separators.
            if (args[0] != strHyphen + strHyphen + "Oh" + iOh.ToString() + i580.ToString())
            {
                return;
            }

            bool createdNew;
            // The semaphore is held until Run returns, so a later launch sees createdNew false and
            // only raises the earlier window.
            using (new Semaphore(1, 1, "SH_COCORO_OFFICE_TSVerification", out createdNew))
            {
                if (createdNew == false)
                {
                    //一つしか起動しない = 既に起動してる場合
                    MyProcess.ShowPrevProcess();
                    return;
                }
                // アプリケーションの初期化
                App app = new App();
                app.InitializeComponent();

                // WPFアプリケーションを実行します
                app.Run();
            }

        }

    }
}
