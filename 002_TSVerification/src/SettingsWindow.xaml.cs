/*
 * Lets the user pick a folder path by typing, browsing or dropping a folder onto the text box, and
 * reports the result through two public fields. The caller sets m_strCSVFolder before the window
 * loads. Window_Loaded then copies it into TextBox_CSVFolder, hooks WndProc to swallow Alt+F4, and
 * wires up drag and drop and grid clicks. TextChanged keeps the complete button enabled only while
 * the text is non-empty, and the focus and mouse handlers show or hide the clear button and the
 * Path_EditCSVFolder shape. Button_Complete_Click sets m_bOK and writes the text back before
 * closing.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
#pragma warning disable CS1591

namespace TSVerification
{
	public partial class SettingsWindow : Window
	{
		#region 定数宣言
		private const int WM_SYSKEYDOWN = 0x0104;	// ALTキー + キーの押下を伝えるメッセージ番号
		private const int VK_F4 = 0x73;					// F4
		#endregion

		#region クラスメンバ変数
		/// <summary>
		/// Works as both input and output. Window_Loaded reads it, so it must be set before the
		/// window loads, and it is overwritten with the text box value only when the complete
		/// button is clicked.
		/// </summary>
		public String m_strCSVFolder;
		/// <summary>
		/// Stays false unless the complete button closed the window, so a caller can tell a
		/// confirmed choice from any other close.
		/// </summary>
		public bool m_bOK = false;
		#endregion

		#region クラスGet/Set
		#endregion

		#region コンストラクタ・デスストラクタ
		public SettingsWindow()
		{
			InitializeComponent();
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
			// Alt+F4 arrives as WM_SYSKEYDOWN with wParam F4, and marking it handled stops the
			// default close. The method is static and touches no window state.
			if (msg == WM_SYSKEYDOWN && wParam.ToInt32() == VK_F4)
			{
				handled = true;	// ALT + F4押下の際はメッセージ送信を阻害する
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// ファイルのドラッグ＆ドロップをサポートする
		/// </summary>
		/// <param name="control"></param>
		/// <param name="tb"></param>
		private void EnableDragDrop(Control control, TextBox tb)
		{
			control.AllowDrop = true;
			// Preview events run before the TextBox's own drag handling, so the Copy or None
			// feedback set here is what the user sees.
			control.PreviewDragOver += (s, e) =>
			{
				// Controlの上に載せられたものがファイルかどうか調べ、
				// ファイルならばCopyのアイコンにする
				e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
				e.Handled = true;
			};

			control.PreviewDrop += (s, e) =>
			{
				// Only the first dropped path is used, and only if it is a directory. If a file is
				// dropped, or a file comes first in the list, the text stays as it was. Example:
				// dropping two folders shows the first one.
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					// ファイルがドロップされた時、ドロップされたファイル名を
					// テキストボックスに表示する
					var fileName = ((string[])e.Data.GetData(DataFormats.FileDrop))[0];
					// ドラッグ＆ドロップされたものがフォルダー？
					if ((System.IO.File.GetAttributes(fileName) & FileAttributes.Directory) == FileAttributes.Directory)
					{
						tb.Text = fileName;
					}
				}
			};
		}

		/// <summary>
		/// ウィンドウ表示直後のときに実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// ウィンドウスタイルを再設定する
			var hwnd = new WindowInteropHelper(this).Handle;
			// The style is read and written back unchanged; WS_SYSMENU is not cleared here.
			int style = GetWindowLong(hwnd, GWL_STYLE);
			SetWindowLong(hwnd, GWL_STYLE, style);

			// OSメッセージフック
			HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);

			// TextBoxへのDrag&drop対応
			EnableDragDrop(TextBox_CSVFolder, TextBox_CSVFolder);

			// Any change to Text here goes through TextChanged, which enables or disables
			// Button_Complete from this value.
			TextBox_CSVFolder.Text = m_strCSVFolder;

			// ContextWindowにKeyイベントを通知する
			Grid_Settings.Focusable = true;
			// Because the grid is focusable, OnMouseDown can take keyboard focus away from the
			// text box. The null style hides the grid's focus rectangle.
			Grid_Settings.FocusVisualStyle = null;
			Grid_Settings.MouseDown += OnMouseDown;

			// CSVフォルダが未入力なら、確定ボタンを無効にしておく
			if (m_strCSVFolder == "")
			{
				// Only an exact empty string disables the button here; a null folder leaves it as
				// it was.
				Button_Complete.IsEnabled = false;
			}

			// Both are hidden at start, whatever TextChanged did above. The focus and mouse
			// handlers show them later.
			Button_CSVFolderClear.Visibility = Visibility.Hidden;
			Path_EditCSVFolder.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// ウインドウクローズ直前のときに実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// フォルダーの参照ボタンクリック時に実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_CSVFolderBrowse_Click(object sender, RoutedEventArgs e)
		{
			// Stays None if no parent window is found, and that case then takes the else branch
			// below.
			DialogResult dlgRet = TSVerification.DialogResult.None;

			FolderBrowserDialog dlg = new FolderBrowserDialog();

			dlg.Title = "フォルダーを選択してください";
			// The dialog starts in the user's Documents folder, unless the text box holds a path
			// to an existing directory.
			dlg.SelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			dlg.IsMultiSelect = false;

			string strFolder = TextBox_CSVFolder.Text;
			if ((strFolder != "") && (System.IO.Directory.Exists(strFolder)))
			{
				dlg.SelectedPath = strFolder;
			}

			// フォルダー参照ダイアログを表示
			DependencyObject obj = sender as DependencyObject;
			if (obj != null)
			{
				// クリックしたコントロールからウィンドウを取得
				Window parentWindow = Window.GetWindow(obj);
				if (parentWindow != null)
				{
					dlgRet = dlg.ShowDialog(parentWindow);
				}
			}
			else
			{
				dlgRet = dlg.ShowDialog(new IntPtr());
			}

			// OKが選択されたら、選択したフォルダーを表示する
			if (dlgRet == TSVerification.DialogResult.OK)
			{
				TextBox_CSVFolder.Text = dlg.SelectedPath;
				// Selecting zero characters at the end puts the caret after the path before focus
				// moves to the text box.
				TextBox_CSVFolder.Select(TextBox_CSVFolder.Text.Length, 0);
				TextBox_CSVFolder.Focus();
			}
			else ///TextBoxのクリアボタンは非表示としておく(TextBoxにフォーカスがあたる前に必ず必要な処理)
			{
				Button_CSVFolderClear.Visibility = Visibility.Hidden;
				// フォルダー参照ボタンにフォーカスを当てる
				Button_CSVFolderBrowse.Focus();
			}

			dlg = null;
		}

		/// <summary>
		/// 設定完了ボタンクリック時に実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_Complete_Click(object sender, RoutedEventArgs e)
		{
			// m_bOK is set and the text copied before Close, so the caller can read both after the
			// window is gone.
			m_bOK = true;
			m_strCSVFolder = TextBox_CSVFolder.Text;

			Close();
		}

		/// <summary>
		/// テキストが変更されると実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TextBox_CSVFolder_TextChanged(object sender, TextChangedEventArgs e)
		{
			// テキストが空の時
			if (TextBox_CSVFolder.Text == "")
			{
				// TextBoxクリアボタンを非表示にする
				Button_CSVFolderClear.Visibility = Visibility.Hidden;

				// 設定完了ボタンを押せないようにする
				Button_Complete.IsEnabled = false;
			}
			else
			{
				// TextBoxにフォーカスがあるとき
				if (TextBox_CSVFolder.IsFocused == true)
				{
					// TextBoxクリアボタンを表示する
					Button_CSVFolderClear.Visibility = Visibility.Visible;
				}

				// 設定完了ボタンを押せるようにする
				Button_Complete.IsEnabled = true;
			}
		}

		/// <summary>
		/// TextBoxにフォーカスがあたった時に実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TextBox_CSVFolder_GotKeyboardFocus(object sender, RoutedEventArgs e)
		{
			Path_EditCSVFolder.Visibility = Visibility.Visible;

			if (TextBox_CSVFolder.Text != "")
			{
				// TextBoxクリアボタンを表示する
				Button_CSVFolderClear.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// TextBoxからフォーカスが外れた時に実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TextBox_CSVFolder_LostKeyboardFocus(object sender, RoutedEventArgs e)
		{
			Path_EditCSVFolder.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// TextBoxにマウスカーソルが入った時に実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TextBox_CSVFolder_MouseEnter(object sender, MouseEventArgs e)
		{
			// TextBoxの値が空ではないとき
			if (TextBox_CSVFolder.Text != "")
			{
				// TextBoxにフォーカスがあたってないとき
				if (TextBox_CSVFolder.IsKeyboardFocused == false)
				{
					// TextBoxクリアボタンを表示する
					Button_CSVFolderClear.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// TextBoxからマウスが外れた時に実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TextBox_CSVFolder_MouseLeave(object sender, MouseEventArgs e)
		{
			// TextBoxの値が空ではないとき
			if (TextBox_CSVFolder.Text != "")
			{
				// TextBoxにフォーカスがあたってないとき
				if (TextBox_CSVFolder.IsKeyboardFocused == false)
				{
					// TextBoxクリアボタンにマウスがあたってないとき
					if (Button_CSVFolderClear.IsMouseOver == false)
					{
						// TextBoxクリアボタンを非表示にする
						Button_CSVFolderClear.Visibility = Visibility.Hidden;
					}
				}
			}

		}

		/// <summary>
		/// TextBoxクリアボタンを押した時に実行する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_CSVFolderClear_Click(object sender, RoutedEventArgs e)
		{
			// TextBoxの値を空にする
			TextBox_CSVFolder.Text = "";

			// TextBoxにフォーカスを設定する
			TextBox_CSVFolder.Focus();
		}

		/// <summary>
		/// ウィンドウ内にマウスクリックされた時に実行される
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		///
		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// すべてのコントロールのフォーカスが外れる
			// ウィンドウクラスにフォーカスが移る
			Grid_Settings.Focus();

			// Moving focus to the grid fires LostKeyboardFocus on the text box. An empty box
			// already has its clear button hidden by TextChanged.
			if (TextBox_CSVFolder.Text != "")
			{
				//TextBoxクリアボタンを非表示にする
				Button_CSVFolderClear.Visibility = Visibility.Hidden;
			}
		}
		#endregion

		#region Windows関数
		[DllImport("user32")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("user32")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwLong);

		/// <summary>
		/// Win32 index of the window style value, used by GetWindowLong and SetWindowLong.
		/// </summary>
		private int GWL_STYLE = -16;
		#endregion
	}
}
