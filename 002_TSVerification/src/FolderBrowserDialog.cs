/*
 * Shows the shell's file open dialog in folder-picking mode and reports the result through its own
 * DialogResult. ShowDialog(Window) turns the owner into a handle and passes it to
 * ShowDialog(IntPtr). That method sets the options, the title and the starting folder, shows the
 * dialog modally, then refills SelectedPathList and SelectedPath. Set Title, SelectedPath and
 * IsMultiSelect before the call, and read the paths only after OK.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace TSVerification
{
    /// <summary>
    /// ShowDialog returns only OK or Cancel, or throws; it never returns None.
    /// </summary>
    public enum DialogResult
    {
        None,
        OK,
        Cancel
    }

    /// <summary>
    /// Folder picker on the shell's file open dialog in folder mode; with IsMultiSelect several
    /// folders can be chosen, and SelectedPathList holds them all.
    /// </summary>
    public class FolderBrowserDialog
    {
        public string Title { get; set; } = string.Empty;
        public string SelectedPath { get; set; } = string.Empty;
        public bool IsMultiSelect { get; set; }
        /// <summary>
        /// Cleared and refilled only after OK, so a cancelled dialog leaves the previous selection
        /// in place.
        /// </summary>
        public List<string> SelectedPathList { get; } = new List<string>();

        /// <summary>
        /// Shell dialog option flags: PICKFOLDERS selects folders instead of files, and
        /// FORCEFILESYSTEM keeps the choice to file-system items so that SIGDN_FILESYSPATH can
        /// return a path.
        /// </summary>
        private const uint FOS_PICKFOLDERS = 0x20;
        private const uint FOS_FORCEFILESYSTEM = 0x40;
        private const uint FOS_ALLOWMULTISELECT = 0x200;
        private const uint SIGDN_FILESYSPATH = 0x80058000;
        /// <summary>
        /// The HRESULT that Show returns when the user dismisses the dialog.
        /// </summary>
        private const int ERROR_CANCELLED_HRESULT = unchecked((int)0x800704C7);

        public DialogResult ShowDialog(Window owner)
        {
            // A null owner becomes IntPtr.Zero, which shows the dialog with no owner window.
            return ShowDialog(owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle);
        }

        public DialogResult ShowDialog(IntPtr owner)
        {
            var dialog = (IFileOpenDialog)new FileOpenDialog();
            try
            {
                // Reads the current options first and then ORs in the new flags, so the dialog's
                // defaults are kept.
                dialog.GetOptions(out uint options);
                options |= FOS_PICKFOLDERS | FOS_FORCEFILESYSTEM | (IsMultiSelect ? FOS_ALLOWMULTISELECT : 0);
                dialog.SetOptions(options);
                if (!string.IsNullOrEmpty(Title))
                {
                    dialog.SetTitle(Title);
                }
                // A starting folder is set only when SelectedPath parses to a shell item (HRESULT
                // 0). Otherwise the dialog opens at its own default location.
                if (!string.IsNullOrEmpty(SelectedPath)
                    && SHCreateItemFromParsingName(SelectedPath, IntPtr.Zero, typeof(IShellItem).GUID, out IShellItem folder) == 0)
                {
                    dialog.SetFolder(folder);
                }

                // Show is PreserveSig, so a cancel comes back as a code instead of an exception.
                int hr = dialog.Show(owner);
                if (hr == ERROR_CANCELLED_HRESULT)
                {
                    return DialogResult.Cancel;
                }
                // Every other failing HRESULT is thrown here; 0 passes through.
                Marshal.ThrowExceptionForHR(hr);

                // GetResults returns every chosen item: exactly one when multi-select is off, and
                // possibly several when it is on.
                dialog.GetResults(out IShellItemArray items);
                items.GetCount(out uint count);
                SelectedPathList.Clear();
                for (uint i = 0; i < count; i++)
                {
                    items.GetItemAt(i, out IShellItem item);
                    item.GetDisplayName(SIGDN_FILESYSPATH, out string path);
                    SelectedPathList.Add(path);
                }
                if (SelectedPathList.Count > 0)
                {
                    // SelectedPath becomes the first chosen folder.
                    SelectedPath = SelectedPathList[0];
                }
                return DialogResult.OK;
            }
            finally
            {
                // Runs on OK, on Cancel and on exceptions, so the COM object is always released.
                Marshal.ReleaseComObject(dialog);
            }
        }

        /// <summary>
        /// Returns the HRESULT directly. LPStruct passes the interface GUID by pointer.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        private static extern int SHCreateItemFromParsingName(string path, IntPtr bindContext,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellItem item);

        [ComImport, Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
        private class FileOpenDialog
        {
        }

        /// <summary>
        /// The methods must stay in vtable order, with Show first and then the dialog methods
        /// through GetSelectedItems. Reordering or removing any of them would make calls land on
        /// the wrong method.
        /// </summary>
        [ComImport, Guid("d57c7288-d4ad-4768-be02-9d969532d960"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOpenDialog
        {
            [PreserveSig] int Show(IntPtr parent);
            void SetFileTypes(uint count, IntPtr filterSpec);
            void SetFileTypeIndex(uint index);
            void GetFileTypeIndex(out uint index);
            void Advise(IntPtr events, out uint cookie);
            void Unadvise(uint cookie);
            void SetOptions(uint options);
            void GetOptions(out uint options);
            void SetDefaultFolder(IShellItem item);
            void SetFolder(IShellItem item);
            void GetFolder(out IShellItem item);
            void GetCurrentSelection(out IShellItem item);
            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string name);
            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string name);
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string text);
            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string label);
            void GetResult(out IShellItem item);
            void AddPlace(IShellItem item, int place);
            void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string extension);
            void Close(int hr);
            void SetClientGuid(ref Guid guid);
            void ClearClientData();
            void SetFilter(IntPtr filter);
            void GetResults(out IShellItemArray items);
            void GetSelectedItems(out IShellItemArray items);
        }

        /// <summary>
        /// The same vtable-order rule applies here. Only GetDisplayName is called.
        /// </summary>
        [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler(IntPtr bindContext, ref Guid handler, ref Guid riid, out IntPtr result);
            void GetParent(out IShellItem parent);
            void GetDisplayName(uint sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string name);
            void GetAttributes(uint mask, out uint attributes);
            void Compare(IShellItem item, uint hint, out int order);
        }

        /// <summary>
        /// The same vtable-order rule applies here. GetCount and GetItemAt are the methods used.
        /// </summary>
        [ComImport, Guid("b63ea76d-1f85-456f-a19c-48159efa858b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemArray
        {
            void BindToHandler(IntPtr bindContext, ref Guid handler, ref Guid riid, out IntPtr result);
            void GetPropertyStore(int flags, ref Guid riid, out IntPtr store);
            void GetPropertyDescriptionList(IntPtr keyType, ref Guid riid, out IntPtr list);
            void GetAttributes(int attribFlags, uint mask, out uint attributes);
            void GetCount(out uint count);
            void GetItemAt(uint index, out IShellItem item);
            void EnumItems(out IntPtr enumShellItems);
        }
    }
}
