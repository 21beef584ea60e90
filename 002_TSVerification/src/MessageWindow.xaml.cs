/*
 * Shows a message in a window that has no system menu and ignores Alt+F4, and closes it when OK is
 * clicked. The constructor only stores the text. Window_Loaded runs once the window handle exists:
 * it clears the WS_SYSMENU style bit, installs WndProc as a message hook and copies the text into
 * TextBlock_Message.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
#pragma warning disable CS1591

namespace TSVerification
{
	public partial class MessageWindow : Window
	{
		#region 定数宣言
		private const int WM_SYSKEYDOWN = 0x0104;	// ALTキー + キーの押下を伝えるメッセージ番号
		private const int VK_F4 = 0x73;					// F4
		#endregion

		#region クラスメンバ変数
		private String m_strMessage = "";
		#endregion

		#region クラスGet/Set
		#endregion

		#region コンストラクタ・デスストラクタ
		public MessageWindow(string strMessage)
		{
			InitializeComponent();
			m_strMessage = strMessage;
		}
		#endregion

		#region クラスメソッド
		/// <summary>
		/// Windows プロシージャのコールバック関数
		/// </summary>
		/// <param name="hwnd"></param>
		/// <param name="msg"></param>
		/// <param name="wParam"></param>
		/// <param name="lParam"></param>
		/// <param name="handled"></param>
		/// <returns></returns>
		private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Alt+F4 arrives as WM_SYSKEYDOWN with wParam equal to VK_F4. Setting handled keeps
			// the default handling from closing the window, and any other message is left
			// unhandled.
			if (msg == WM_SYSKEYDOWN && wParam.ToInt32() == VK_F4)
			{
				handled = true;	// ALT + F4押下の際はメッセージ送信を阻害する
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// ウィンドウ表示直後のときに実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// 画面の閉じるボタン(システムメニュー)を非表示にする
			var hwnd = new WindowInteropHelper(this).Handle;
			int style = GetWindowLong(hwnd, GWL_STYLE);
			// Clearing WS_SYSMENU (0x00080000) removes the title-bar close button and system menu.
			// The style is read first so every other bit keeps its value.
			style &= ~WS_SYSMENU;
			SetWindowLong(hwnd, GWL_STYLE, style);

			// OSメッセージフック
			HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);

			TextBlock_Message.Text = m_strMessage;
		}

		/// <summary>
		/// 「OK」ボタンクリック時に実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		#endregion

		#region Windows関数
		[DllImport("user32")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwLong);

		private int GWL_STYLE = -16;      // SetWindowLongメソッドの設定値
		private int WS_SYSMENU = 0x00080000;  // XボタンやControl Boxを表示する
		#endregion
	}
}
