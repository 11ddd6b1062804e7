/*
 * Declares the managed side of mtapi.dll: status codes, function IDs, structs whose field layout
 * must match the native ones, and static P/Invoke entry points; the class keeps no state. The mt
 * functions fill arrays or text buffers with ports, Careers, makers and handsets, and take or
 * return a PFCPHandsetList. hsOpen takes a window handle and message ID, and the other hs
 * functions set options and start, stop or query put, get, list, delete and make-folder
 * operations. Strings go to the DLL as ANSI wherever a CharSet is given.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

class MTAPI
{
    //----------------------------------
    // 1.各APIで使用する定義
    //----------------------------------
    //----------------------------------
    // PFCP制御定義
    //----------------------------------
    //----------------------------------
    // 機能ID
    //----------------------------------

    public enum MESSAGE:uint
    {
        /// <summary>
        /// Codes below 0x1000 are final outcomes, those from 0x1000 report send and receive
        /// progress, those from 0x1F00 report the content-protection step, and those from 0x2000
        /// ask for an operation on the handset. The enum is uint, the same type as
        /// MTAPIEventArgs.WPARAM and LPARAM.
        /// </summary>
        ER_PFCP_SUCCESS = 0,                            //成功
        ER_PFCP_CANCEL = 1,                             //キャンセル
        ER_PFCP_STOP = 2,                               //中断
        ER_PFCP_TIMEOUT = 3,                            //タイムアウト
        ER_PFCP_BADMODEL = 4,                           //端末と通信の機種整合性エラー
        ER_PFCP_COMERROR = 5,                           //通信エラー
        ER_PFCP_MEMERROR = 6,                           //メモリエラー
        ER_PFCP_BADCODE = 7,                            //パリティエラー
        ER_PFCP_FILEERROR = 8,                          //ファイルまたはディレクトリが存在しない
        ER_PFCP_SETTING = 0x1000,                       //設定
        /// <summary>
        /// The low digit follows one pattern in both directions: 1 starts, 2 is in progress, 3
        /// ends. Sending runs 0x1001, 0x1002, 0x1003, and receiving runs 0x1011, 0x1012, 0x1013.
        /// </summary>
        ER_PFCP_STARTSEND = 0x1001,                     //送信を開始
        ER_PFCP_SENDING = 0x1002,                       //送信中
        ER_PFCP_ENDSEND = 0x1003,                       //送信終了
        ER_PFCP_STARTRECEIVE = 0x1011,                  //受信開始
        ER_PFCP_RECEIVING = 0x1012,                     //受信中
        ER_PFCP_ENDRECEIVE = 0x1013,                    //受信終了
        ER_PFCP_RECEIVEFILEINFO = 0x1014,               //ファイル情報受信

        //コンテンツ保護
        ER_PFCP_KC_SUCCESS = 0x1F00,                    //コンテンツ保護処理　成功  
        ER_PFCP_KC_CANCEL = 0x1F01,                     //コンテンツ保護処理　キャンセル  
        ER_PFCP_KC_COMERROR = 0x1F02,                   //コンテンツ保護処理　通信エラー

        /// <summary>
        /// 0x2003 equals 0x2001 | 0x2002, and its comment names the operations of both.
        /// </summary>
        ER_PFCP_NEEDOPARATION = 0x2000,                 //端末に必要な操作があります。
        ER_PFCP_INPUTPASSWORD = 0x2001,                 //端末のロック解除操作が必要です。	
        ER_PFCP_INPUTVALIDATION = 0x2002,               //端末の認証操作が必要です。	
        ER_PFCP_INPUTPASSVALID = 0x2003                 //端末のロック解除と認証操作が必要です。
    };
    public enum FUNCTION:int
    {
        /// <summary>
        /// These values are taken by hsCanUseFunctionE and hsNeedSecNumE. Apart from HS_MT_SetPath,
        /// the high hex digit groups them: 0x1xx connect and put, 0x2xx list and get, 0x3xx delete,
        /// 0x4xx make folder. For example, 514 is 0x202.
        /// </summary>
        HS_MT_SetPath = 14,                             //パスの指定
        HS_MT_OpenConnection = 256,                     //接続開始
        HS_MT_StartPutFiles = 257,                      //ファイルのput    （ファイル名指定版）
        HS_MT_StartPutFilesB = 258,                     //ファイルのput　　（バッファ指定版）
        HS_MT_StartGetFileList = 513,                   //ファイルのリスト取得
        HS_MT_StartGetFiles = 514,                      //ファイルのget
        HS_MT_StartGetAllPictures = 515,                //画像フォルダ全体のget
        HS_MT_StartGetAllRingtones = 516,               //着メロフォルダ全体のget
        HS_MT_StartGetAllMovies = 517,                  //動画フォルダ全体のget
        HS_MT_StartDeleteFiles = 769,                   //ファイルのdelete  
        HS_MT_StartMakeFolder = 1025,                   //フォルダ作成
    };

    public struct PFCPPortList
    {
        /// <summary>
        /// ByValTStr embeds the string inline as a fixed array of SizeConst characters ending in a
        /// null, so longer text is cut short. Field order and sizes must match the native struct
        /// exactly, or every later field is read from the wrong offset.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60)]public string Name;
        public Int32 PortNum;
    };

    public struct PFCPHandsetList
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]public string Code;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]public string Career;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]public string Maker;
    };

    public struct PFCPDate
    {
        public Int32 Year;
        public Int32 Month;
        public Int32 Day;
        public Int32 Hour;
        public Int32 Minute;
        public Int32 Second;
    };

    public struct PFCPFileList
    {
        /// <summary>
        /// Because of the IntPtr Data field, this struct's size and later offsets differ between
        /// 32-bit and 64-bit processes.
        /// </summary>
        public UInt32 FileID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]public String FileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]public String FolderName;
        public UInt32 FolderID;
        public UInt32 FileSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]public String Title;
        public Int32 Protect;
        /// <summary>
        /// Each nested PFCPDate is laid out inline as six Int32 fields, not as a pointer.
        /// </summary>
        public PFCPDate CreatedDate;
        public PFCPDate UpdatedDate;
        public UInt32 Tag;
        public IntPtr Data;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]public String LocalFileName; //ローカルで選択したファイル名
    };

    public struct PFCPBuffList
    {
        /// <summary>
        /// Unlike the other structs, the name and data here are raw pointers. The caller must place
        /// them in unmanaged memory and keep that memory alive while the DLL can read it.
        /// </summary>
        public IntPtr FileName;
        public IntPtr Buff;
        public Int32 BuffLen;
    };

    //-------------------------------------------------------------------
    // 3.関数のインポート
    //-------------------------------------------------------------------

    [DllImport("mtapi.dll")]
    public static extern Int32 mtGetDLLVersion();

    /// <summary>
    /// The array must be allocated before the call; [Out] copies the elements the DLL writes back
    /// into it.
    /// </summary>
    [DllImport("mtapi.dll")]
    public static extern Int32 mtGetPortList([Out,MarshalAs(UnmanagedType.LPArray)]PFCPPortList[] PortList,Int32 Num);

    /// <summary>
    /// StringBuilder marshals as a writable ANSI buffer, so its capacity should be at least the
    /// MaxLength passed with it.
    /// </summary>
    [DllImport("mtapi.dll", CharSet = CharSet.Ansi)]
    public static extern Int32 mtGetCareerList(string Maker, StringBuilder CareerList, Int32 MaxLength);
    [DllImport("mtapi.dll", CharSet = CharSet.Ansi)]
    public static extern Int32 mtGetMakerList(string Career, StringBuilder MakerList, Int32 MaxLength);

    [DllImport("mtapi.dll", CharSet = CharSet.Ansi)]
    public static extern Int32 mtGetHandsetList(string Career, string Maker, [Out,MarshalAs(UnmanagedType.LPArray)]PFCPHandsetList[] HandsetList, Int32 Num);
    /// <summary>
    /// ref passes the struct's address, with its strings laid out inline as declared.
    /// </summary>
    [DllImport("mtapi.dll")]
    public static extern Boolean mtSetHandset(ref PFCPHandsetList Handset);

    [DllImport("mtapi.dll")]
    public static extern Boolean mtGetAutoDetectInfo(out PFCPPortList Port, out PFCPHandsetList Handset);

    //----------------------------------
    //【構文】
    //  BOOL hsOpen(
    //      HWND      hWnd,
    //      UINT      wmID
    //  )
    [DllImport("mtapi.dll")]
    public static extern Boolean hsOpen(IntPtr hWnd, UInt32 wmID);

    /// <summary>
    /// Boolean marshals by default as a 4-byte Win32 BOOL, which matches the BOOL in the syntax
    /// comments.
    /// </summary>
    [DllImport("mtapi.dll")]
    public static extern Boolean hsClose();
    
    /// <summary>
    /// FUNCTION marshals as its underlying Int32.
    /// </summary>
    [DllImport("mtapi.dll")]
    public static extern Boolean hsCanUseFunctionE(FUNCTION Func);

    [DllImport("mtapi.dll", CharSet = CharSet.Ansi)]
    public static extern Boolean hsSetTempDirectory(string Directory);
    
    /// <summary>
    /// An Int32 drops leading zeros, so "0012" and "12" give the same SecNum; only hsSetSecNumEx
    /// passes a Length beside it. SecNumDlg's eight-digit mask keeps entries at or below 99999999,
    /// which is within Int32 range.
    /// </summary>
    [DllImport("mtapi.dll")]
    public static extern Boolean hsSetSecNum(Int32 SecNum);
    [DllImport("mtapi.dll")]
    public static extern Boolean hsSetSecNumEx(Int32 SecNum,Int32 Length);
    [DllImport("mtapi.dll")]
    public static extern Boolean hsNeedSecNumE(FUNCTION Func);
    
    [DllImport("mtapi.dll", CharSet = CharSet.Ansi)]
    public static extern Int32 hsCheckFileType(string Type);
    
    [DllImport("mtapi.dll")]
    public static extern UInt32 hsGetDisplaySize();
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsSetComState(Int32 Port,Int32 Speed,Int32 TimeOut);

    [DllImport("mtapi.dll", CharSet = CharSet.Ansi)]
    public static extern Boolean hsGetHandsetInfo(
        StringBuilder Career, Int32 cMaxLength, StringBuilder Phone, Int32 pMaxLength);
    [DllImport("mtapi.dll")]
    public static extern UInt32 hsGetComSpeed();
    
    /// <summary>
    /// The path uses the same PFCPFileList layout as file entries, passed by reference.
    /// </summary>
    [DllImport("mtapi.dll")]
    public static extern Boolean hsSetPath(ref PFCPFileList Path);

    //----------------------------------
    //【構文】
    //  BOOL hsOpenConnection();
    //  BOOL hsCloseConnection();
    //  BOOL hsStartPutFiles(LPCTSTR Path);
    //  BOOL hsStartPutFilesB(PPFCPBuffList BuffList,Int32 Num);
    //  BOOL hsStartGetFileList(PPFCPFileList FileList,Int32 Num);
    //  BOOL hsStartGetFiles(PPFCPFileList FileList,Int32 Num);
    //  BOOL hsStartGetAllPictures(PPFCPFileList FileList,Int32 Num);
    //  BOOL hsStartGetAllRingtones(PPFCPFileList FileList,Int32 Num);
    //  BOOL hsStartGetAllMovies(PPFCPFileList FileList,Int32 Num);
    //  BOOL hsStartDeleteFiles(PPFCPFileList FileList,Int32 Num);
    //  BOOL hsStartMakeFolder(PPFCPFileList ParentPath,LPCTSTR FolderName);
    //  BOOL hsStopPut();
    //  BOOL hsStopGet();
    //  BOOL hsIsBusy();
    //  BOOL hsIsConnect();
    [DllImport("mtapi.dll")]
    public static extern Boolean hsOpenConnection();
    [DllImport("mtapi.dll")]
    public static extern Boolean hsCloseConnection();
    
    [DllImport("mtapi.dll", CharSet = CharSet.Ansi)]
    public static extern Boolean hsStartPutFiles(string FileList);
    
    /// <summary>
    /// The Start functions here take a raw pointer plus a count instead of a managed array. The
    /// caller lays out the entries itself, each Marshal.SizeOf of the element type apart:
    /// PFCPBuffList here and PFCPFileList for the others, as the syntax comments show.
    /// </summary>
    [DllImport("mtapi.dll")]
    public static extern Boolean hsStartPutFilesB(IntPtr BuffList, Int32 Num);
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsStartGetFileList(IntPtr FileList, Int32 Num);
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsStartGetFiles(IntPtr FileList, Int32 Num);
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsStartGetAllPictures(IntPtr FileList, Int32 Num);
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsStartGetAllRingtones(IntPtr FileList, Int32 Num);
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsStartGetAllMovies(IntPtr FileList, Int32 Num);
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsStartDeleteFiles(IntPtr FileList, Int32 Num);
    
    /// <summary>
    /// The parent is passed by ref as a full PFCPFileList, while the new name goes as a separate
    /// ANSI string.
    /// </summary>
    [DllImport("mtapi.dll", CharSet = CharSet.Ansi)]
    public static extern Boolean hsStartMakeFolder(ref PFCPFileList ParentPath, string FolderName);
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsStopPut();
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsStopGet();
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsIsBusy();
    
    [DllImport("mtapi.dll")]
    public static extern Boolean hsIsConnect();
}
