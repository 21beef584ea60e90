using System;
using System.Collections;
using System.Xml.Serialization;


namespace TSVerification
{
    /// <summary>
    /// ユーザー環境設定用クラス
    /// </summary>
    public class Settings
    {
        // 終了時のフォルダー
        [XmlElement("CSV_Folder")]
        public String strCSVFolder = "";

        //最大登録ファイル数
        [XmlElement("Max_Number_Verification_Files")]
        public int iMaxNumberVerificationFiles = 36000;

        //最大登録フォルダ数
        [XmlElement("Max_Number_Folder_List")]
        public int iMaxNumberFolderList = 100;

        //検証フォルダー
        [XmlArray("Verification_Folder"),XmlArrayItem("Folder", typeof(FolderListClass))]
        public ArrayList VerificationFolders;
     }
}
