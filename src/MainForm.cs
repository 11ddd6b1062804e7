/*
 * Runs a two-pane file manager for a handset reached through the MTAPI class: the tree shows
 * folders or fixed categories, the list shows the selected node's files, and dropping files in or
 * dragging rows out sends or fetches them. Each operation starts with an hs call and finishes
 * later in MainForm_MTAPIEvent, which routes the message by RunType and by CelType. Every list
 * fetch, download and delete uses the one unmanaged buffer getMFileList, so operations run one at
 * a time, with controls locked from StartInit until the handler is back at Idle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MobileFileManager
{
	partial class MainForm
	{
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージリソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container, which owns ilIcon because the image list was
			// created with it; the base call then disposes the form itself.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			//コントロール宣言
			this.pTop = new System.Windows.Forms.Panel();
			this.btnConnect = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.tbSecNum = new System.Windows.Forms.MaskedTextBox();
			this.lSecNum = new System.Windows.Forms.Label();
			this.ssStatus = new System.Windows.Forms.StatusStrip();
			this.tsslStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.scPanel = new System.Windows.Forms.SplitContainer();
			this.tvFolder = new System.Windows.Forms.TreeView();
			this.ilIcon = new System.Windows.Forms.ImageList(this.components);
			this.lvFile = new System.Windows.Forms.ListView();
			this.chFileName = new System.Windows.Forms.ColumnHeader();
			this.chTitle = new System.Windows.Forms.ColumnHeader();
			this.chSize = new System.Windows.Forms.ColumnHeader();
			this.chProtect = new System.Windows.Forms.ColumnHeader();
			this.chUpdate = new System.Windows.Forms.ColumnHeader();
			this.chCreate = new System.Windows.Forms.ColumnHeader();
			this.btnAbout = new System.Windows.Forms.Button();
			this.pLink = new System.Windows.Forms.Panel();
			this.pTop.SuspendLayout();
			this.ssStatus.SuspendLayout();
			this.scPanel.Panel1.SuspendLayout();
			this.scPanel.Panel2.SuspendLayout();
			this.scPanel.SuspendLayout();
			this.pLink.SuspendLayout();
			this.SuspendLayout();
			// 
			// pTop
			// 
			this.pTop.Controls.Add(this.pLink);
			this.pTop.Controls.Add(this.btnConnect);
			this.pTop.Controls.Add(this.btnDelete);
			this.pTop.Controls.Add(this.btnRefresh);
			this.pTop.Controls.Add(this.tbSecNum);
			this.pTop.Controls.Add(this.lSecNum);
			this.pTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pTop.Location = new System.Drawing.Point(0, 0);
			this.pTop.Margin = new System.Windows.Forms.Padding(0);
			this.pTop.Name = "pTop";
			this.pTop.Size = new System.Drawing.Size(632, 30);
			this.pTop.TabIndex = 4;
			// 
			// btnConnect
			// 
			this.btnConnect.Enabled = false;
			this.btnConnect.Location = new System.Drawing.Point(320, 6);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(48, 19);
			this.btnConnect.TabIndex = 5;
			this.btnConnect.Text = "接続";
			this.btnConnect.UseVisualStyleBackColor = true;
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Enabled = false;
			this.btnDelete.Location = new System.Drawing.Point(260, 6);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(48, 19);
			this.btnDelete.TabIndex = 4;
			this.btnDelete.Text = "削除";
			this.btnDelete.UseVisualStyleBackColor = true;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnRefresh
			// 
			this.btnRefresh.Enabled = false;
			this.btnRefresh.Location = new System.Drawing.Point(200, 6);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(48, 19);
			this.btnRefresh.TabIndex = 3;
			this.btnRefresh.Text = "更新";
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// tbSecNum
			// 
			this.tbSecNum.Enabled = false;
			this.tbSecNum.Location = new System.Drawing.Point(71, 6);
			this.tbSecNum.Mask = "99999999";
			this.tbSecNum.Name = "tbSecNum";
			this.tbSecNum.PasswordChar = '*';
			this.tbSecNum.Size = new System.Drawing.Size(60, 19);
			this.tbSecNum.TabIndex = 2;
			// 
			// lSecNum
			// 
			this.lSecNum.AutoSize = true;
			this.lSecNum.Location = new System.Drawing.Point(12, 9);
			this.lSecNum.Name = "lSecNum";
			this.lSecNum.Size = new System.Drawing.Size(53, 12);
			this.lSecNum.TabIndex = 0;
			this.lSecNum.Text = "暗証番号";
			// 
			// ssStatus
			// 
			this.ssStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsslStatus});
			this.ssStatus.Location = new System.Drawing.Point(0, 344);
			this.ssStatus.Name = "ssStatus";
			this.ssStatus.Size = new System.Drawing.Size(632, 22);
			this.ssStatus.TabIndex = 5;
			// 
			// tsslStatus
			// 
			this.tsslStatus.Name = "tsslStatus";
			this.tsslStatus.Size = new System.Drawing.Size(0, 17);
			// 
			// scPanel
			// 
			this.scPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scPanel.Location = new System.Drawing.Point(0, 30);
			this.scPanel.Margin = new System.Windows.Forms.Padding(0);
			this.scPanel.Name = "scPanel";
			// 
			// scPanel.Panel1
			// 
			this.scPanel.Panel1.Controls.Add(this.tvFolder);
			this.scPanel.Panel1MinSize = 200;
			// 
			// scPanel.Panel2
			// 
			this.scPanel.Panel2.Controls.Add(this.lvFile);
			this.scPanel.Panel2MinSize = 200;
			this.scPanel.Size = new System.Drawing.Size(632, 314);
			this.scPanel.SplitterDistance = 202;
			this.scPanel.TabIndex = 6;
			// 
			// tvFolder
			// 
			this.tvFolder.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvFolder.HideSelection = false;
			this.tvFolder.ImageIndex = 0;
			this.tvFolder.ImageList = this.ilIcon;
			this.tvFolder.Location = new System.Drawing.Point(0, 0);
			this.tvFolder.Margin = new System.Windows.Forms.Padding(0);
			this.tvFolder.Name = "tvFolder";
			this.tvFolder.SelectedImageIndex = 1;
			this.tvFolder.Size = new System.Drawing.Size(202, 314);
			this.tvFolder.TabIndex = 0;
			this.tvFolder.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.tvFolder_ControlRemoved);
			this.tvFolder.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFolder_AfterSelect);
			this.tvFolder.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvFolder_BeforeSelect);
			// 
			// ilIcon
			// 
			this.ilIcon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilIcon.ImageStream")));
			this.ilIcon.TransparentColor = System.Drawing.Color.Transparent;
			this.ilIcon.Images.SetKeyName(0, "folder1.bmp");
			this.ilIcon.Images.SetKeyName(1, "folder2.bmp");
			// 
			// lvFile
			// 
			this.lvFile.AllowDrop = true;
			this.lvFile.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chFileName,
            this.chTitle,
            this.chSize,
            this.chProtect,
            this.chUpdate,
            this.chCreate});
			this.lvFile.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvFile.HideSelection = false;
			this.lvFile.Location = new System.Drawing.Point(0, 0);
			this.lvFile.Margin = new System.Windows.Forms.Padding(0);
			this.lvFile.Name = "lvFile";
			this.lvFile.Size = new System.Drawing.Size(426, 314);
			this.lvFile.TabIndex = 1;
			this.lvFile.UseCompatibleStateImageBehavior = false;
			this.lvFile.View = System.Windows.Forms.View.Details;
			this.lvFile.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.lvFile_QueryContinueDrag);
			this.lvFile.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvFile_DragDrop);
			this.lvFile.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lvFile_ItemSelectionChanged);
			this.lvFile.DragEnter += new System.Windows.Forms.DragEventHandler(this.lvFile_DragEnter);
			this.lvFile.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvFile_ItemDrag);
			// 
			// chFileName
			// 
			this.chFileName.Text = "ファイル名";
			this.chFileName.Width = 180;
			// 
			// chTitle
			// 
			this.chTitle.Text = "タイトル";
			this.chTitle.Width = 180;
			// 
			// chSize
			// 
			this.chSize.Text = "ファイルサイズ";
			this.chSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.chSize.Width = 85;
			// 
			// chProtect
			// 
			this.chProtect.Text = "プロテクト情報";
			this.chProtect.Width = 85;
			// 
			// chUpdate
			// 
			this.chUpdate.Text = "更新日";
			this.chUpdate.Width = 180;
			// 
			// chCreate
			// 
			this.chCreate.Text = "作成日";
			this.chCreate.Width = 180;
			// 
			// btnAbout
			// 
			this.btnAbout.Enabled = false;
			this.btnAbout.Location = new System.Drawing.Point(9, 6);
			this.btnAbout.Name = "btnAbout";
			this.btnAbout.Size = new System.Drawing.Size(101, 19);
			this.btnAbout.TabIndex = 6;
			this.btnAbout.Text = "バージョン情報";
			this.btnAbout.UseVisualStyleBackColor = true;
			this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
			// 
			// pLink
			// 
			this.pLink.Controls.Add(this.btnAbout);
			this.pLink.Dock = System.Windows.Forms.DockStyle.Right;
			this.pLink.Location = new System.Drawing.Point(510, 0);
			this.pLink.Margin = new System.Windows.Forms.Padding(0);
			this.pLink.Name = "pLink";
			this.pLink.Padding = new System.Windows.Forms.Padding(6);
			this.pLink.Size = new System.Drawing.Size(122, 30);
			this.pLink.TabIndex = 5;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(632, 366);
			this.Controls.Add(this.scPanel);
			this.Controls.Add(this.ssStatus);
			this.Controls.Add(this.pTop);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(640, 400);
			this.Name = "MainForm";
			this.Text = "MobileFileManager";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.MTAPIEvent += new MobileFileManager.MTAPIForm.MTAPIEventHandler(this.MainForm_MTAPIEvent);
			this.pTop.ResumeLayout(false);
			this.pTop.PerformLayout();
			this.ssStatus.ResumeLayout(false);
			this.ssStatus.PerformLayout();
			this.scPanel.Panel1.ResumeLayout(false);
			this.scPanel.Panel2.ResumeLayout(false);
			this.scPanel.ResumeLayout(false);
			this.pLink.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#region 画面ロジック
		/// <summary>
		/// Lowest library version accepted in MainForm_Load, compared with mtGetDLLVersion; 920 is
		/// shown to the user as 0.920.
		/// </summary>
		private const int MTAPIVer = 920;
		/// <summary>
		/// Capacity of getMFileList in PFCPFileList entries, and the limit passed to every list and
		/// category fetch.
		/// </summary>
		private const int MAX_FILE_NUM = 2048;
		/// <summary>
		/// Allocated once in MainForm_Load and freed in MainForm_FormClosed. Fetches leave their
		/// entries here for the success message to read back, and downloads and deletes write their
		/// requests here first, so each new operation overwrites the previous one's data.
		/// </summary>
		private IntPtr getMFileList = IntPtr.Zero;

		//動作種別
		private enum CEL_TYPE
		{
			/// <summary>
			/// Tree: the device supports hsSetPath, so folders are listed one level at a time by
			/// passing a folder's entry back to hsSetPath. List: a single flat folder node. Type:
			/// three fixed nodes for pictures, ringtones and movies, each with its own fetch call.
			/// </summary>
			Tree = 1,
			List = 2,
			Type = 3,
		}
		/// <summary>
		/// Set just before a start call and read by MainForm_MTAPIEvent to decide what a success
		/// message completes; any end or failure puts it back to Idle.
		/// </summary>
		private enum RUN_TYPE
		{
			Idle = -1, //アイドル中
			PutFiles = 0, //ファイル送信
			GetList = 1, //ファイルリスト取得
			GetFiles = 2, //ファイル取得
			GetPic = 3, //ピクチャー取得
			GetMelody = 4, //メロディ取得
			GetMovie = 5, //ムービー取得
			DelFiles = 6, //ファイル削除
			MakeFolder = 7, //フォルダ作成
			OpenConnection = 8, //接続開始
		}
		private RUN_TYPE RunType = RUN_TYPE.Idle;
		/// <summary>
		/// Chosen at load from the functions the device supports. Until it is set it holds 0, which
		/// matches no member, so the handlers' CelType branches do nothing.
		/// </summary>
		private CEL_TYPE CelType;
		/// <summary>
		/// Progress number shown in the status bar: reset to 0 before each operation and raised on
		/// each start-of-send or start-of-receive message. Several methods declare a local n, and
		/// they use this.n to reach this field.
		/// </summary>
		private int n;
		/// <summary>
		/// Starts as the per-user application data path plus a backslash. MainForm_Load appends the
		/// port number and handset code, so port 3 with code AB gives ...\3-AB\. Downloads land
		/// here, and the whole folder is deleted on close.
		/// </summary>
		private string TempFolder = Application.LocalUserAppDataPath + "\\";

		//初期化
		public MainForm()
		{
			InitializeComponent();
		}

		//ロード時
		private void MainForm_Load(object sender, EventArgs e)
		{
			// Runs start-up in order: version check, detection loop, port setup, layout choice,
			// buffer allocation and temp folder. It then either waits for the connection message
			// or starts the first fetch directly. Each failure shows a message and closes the
			// form.
			bool bSuccess;

			//バージョン確認
			int ver = MTAPI.mtGetDLLVersion();
			// Only 0.xxx versions of at least 920 pass: 935 passes, 915 fails the lower bound, and
			// 1005 fails because 1005 / 1000 is 1; the message would show it as 1.5.
			if ((ver / 1000) != 0 || ver < MTAPIVer)
			{
				//動作バージョンを満たさない
				MessageBox.Show("M.T.APIのバージョンを確認してください。\nご利用可能なバージョンは 0." + MTAPIVer.ToString() + "～0.999 ですが、\nご利用のバージョンは " + (ver / 1000).ToString() + "." + (ver % 1000).ToString() + "です。", Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Close();
				return;
			}

			// Placeholders only; mtGetAutoDetectInfo fills both through its out parameters.
			MTAPI.PFCPPortList port = new MTAPI.PFCPPortList();
			MTAPI.PFCPHandsetList handset = new MTAPI.PFCPHandsetList();

			//接続方法の自動認識（認識OKになるまで）
			do
			{
				//接続方法の自動認識
				bSuccess = MTAPI.mtGetAutoDetectInfo(out port, out handset);

				//認識失敗
				if (!bSuccess)
				{
					//再試行 or 中止
					DialogResult iRes = MessageBox.Show("携帯電話を接続してください。", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
					// Cancel closes the form. OK leaves bSuccess false, so the loop tries
					// detection again.
					if (iRes == DialogResult.Cancel)
					{
						//中止
						Close();
						return;
					}
				}
				else
				{
					//接続方法の自動認識
					bSuccess = MTAPI.mtGetAutoDetectInfo(out port, out handset);

					//認識成功
					if (bSuccess)
					{
						//携帯に対応しているか
						bSuccess = MTAPI.mtSetHandset(ref handset);
						// Answering No leaves bSuccess false, so detection repeats. Only a handset
						// accepted by mtSetHandset sets the title and extends TempFolder.
						if (!bSuccess)
						{
							//終了確認
							DialogResult iRes = MessageBox.Show("自動認識に対応していない携帯電話のようです。\n終了しますか？", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
							if (iRes == DialogResult.Yes)
							{
								//終了
								Close();
								return;
							}
						}
						else
						{
							//タイトル設定
							Text = Text + " - " + handset.Career + " " + handset.Name;
							//テンポラリフォルダ設定
							TempFolder = TempFolder + port.PortNum + "-" + handset.Code + "\\";
						}
					}
				}
			}
			while (!bSuccess);


			//ポート開き
			bSuccess = MTAPI.hsOpen(Handle, WM_MTAPI);

			// hsSetComState runs only after hsOpen succeeds, with the detected port and the fixed
			// arguments 3 and 3000. A failure in either skips the connection block and reaches the
			// error below.
			if (bSuccess)
			{
				//通信設定タイプ
				bSuccess = MTAPI.hsSetComState(port.PortNum, 3, 3000);
			}

			//暗証番号が要求された場合
			if (bSuccess && MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_OpenConnection))
			{
				// The PIN stays in tbSecNum for reuse. Its length goes along with the number, so
				// 0123 is sent as 123 with length 4.
				if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_OpenConnection))
				{
					SecNumDlg dlg = new SecNumDlg();
					dlg.ShowDialog();

					//暗証番号を入力
					tbSecNum.Text = dlg.GetSecNum();
					MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
				}

				// Set before the layout choice so that the success message after hsOpenConnection
				// reaches the OpenConnection branch of MainForm_MTAPIEvent.
				RunType = RUN_TYPE.OpenConnection;

				//階層の種類を判定
				if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_SetPath))
				{
					CelType = CEL_TYPE.Tree;
				}
				else if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartGetFileList))
				{
					// The node is selected before CelType is assigned, so any AfterSelect raised
					// here does not match the Type branch and starts no fetch. The listing comes
					// once the connection completes.
					tvFolder.Nodes.Add(new TreeNode("データフォルダ"));
					tvFolder.SelectedNode = tvFolder.Nodes[0];
					CelType = CEL_TYPE.List;
				}
				else if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartGetAllPictures) && MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartGetAllRingtones) && MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartGetAllMovies))
				{
					tvFolder.Nodes.AddRange(new TreeNode[]{
						new TreeNode("ピクチャー"),
						new TreeNode("メロディ"),
						new TreeNode("ムービー"),
					});
					tvFolder.SelectedNode = tvFolder.Nodes[0];
					CelType = CEL_TYPE.Type;
				}
				else
				{
					MessageBox.Show("非対応機種です。\n" + handset.Career + " " + handset.Name, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Close();
					return;
				}

				// This only starts the connection; completion arrives as a message, which is why
				// the method returns at the OpenConnection check below.
				bSuccess = MTAPI.hsOpenConnection();
			}

			if (!bSuccess)
			{
				MessageBox.Show("通信設定エラー", Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Close();
				return;
			}

			// Room for MAX_FILE_NUM entries of the marshalled PFCPFileList size: with an entry
			// size S the block is 2048 × S bytes.
			getMFileList = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MTAPI.PFCPFileList)) * MAX_FILE_NUM);
			if (getMFileList == IntPtr.Zero)
			{
				MessageBox.Show("作業領域の確保に失敗しました。", Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Close();
				return;
			}

			// The temp folder is created or emptied before the library is pointed at it.
			InitTempFolder();
			MTAPI.hsSetTempDirectory(TempFolder);

			//接続開始済みの場合は接続完了の通知で続きを行う
			if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_OpenConnection))
			{
				// Devices with a connection step stop here, and MainForm_MTAPIEvent continues from
				// the OpenConnection success message. The branches below serve the other devices
				// and start the first fetch directly.
				return;
			}

			if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_SetPath))
			{
				MTAPI.PFCPFileList folder =new MTAPI.PFCPFileList();
				// A default PFCPFileList given to hsSetPath is used throughout as the root folder,
				// wherever no folder node is selected.
				MTAPI.hsSetPath(ref folder);
				RunType = RUN_TYPE.GetList;
				CelType = CEL_TYPE.Tree;
				n = 0;

				if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetFileList))
				{
					SecNumDlg dlg = new SecNumDlg();
					dlg.ShowDialog();

					//暗証番号を入力
					tbSecNum.Text = dlg.GetSecNum();
					MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
				}

				// The number of entries returned comes back later as LPARAM of the success
				// message, which reads them from getMFileList.
				if (MTAPI.hsStartGetFileList(getMFileList, MAX_FILE_NUM))
				{
					StartInit();
				}
			}
			else if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartGetFileList))
			{
				// This local n is the index of the new node and hides the field, hence this.n
				// below.
				int n = tvFolder.Nodes.Add(new TreeNode("データフォルダ"));
				tvFolder.SelectedNode = tvFolder.Nodes[n];
				RunType = RUN_TYPE.GetList;
				CelType = CEL_TYPE.List;
				this.n = 0;

				if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetFileList))
				{
					SecNumDlg dlg = new SecNumDlg();
					dlg.ShowDialog();

					//暗証番号を入力
					tbSecNum.Text = dlg.GetSecNum();
					MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
				}


				if (MTAPI.hsStartGetFileList(getMFileList, MAX_FILE_NUM))
				{
					StartInit();
				}
			}
			else if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartGetAllPictures) && MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartGetAllRingtones) && MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartGetAllMovies))
			{
				tvFolder.Nodes.AddRange(new TreeNode[]{
					new TreeNode("ピクチャー"),
					new TreeNode("メロディ"),
					new TreeNode("ムービー"),
				});
				tvFolder.SelectedNode = tvFolder.Nodes[0];
				RunType = RUN_TYPE.GetPic;
				CelType = CEL_TYPE.Type;
				n = 0;

				if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetAllPictures))
				{
					SecNumDlg dlg = new SecNumDlg();
					dlg.ShowDialog();

					//暗証番号を入力
					tbSecNum.Text = dlg.GetSecNum();
					MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
				}

				// Pictures go to their own subfolder, emptied first and handed to
				// hsSetTempDirectory. Ringtones and Movies are handled the same way elsewhere.
				InitTempFolder("Pictures\\");
				MTAPI.hsSetTempDirectory(TempFolder + "Pictures\\");
				if (MTAPI.hsStartGetAllPictures(getMFileList, MAX_FILE_NUM))
				{
					StartInit();
				}
			}
			else
			{
				//ファイル取得が出来ない
				MessageBox.Show("非対応機種です。\n" + handset.Career + " " + handset.Name, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Close();
			}
		}

		//クローズ時
		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			//接続終了
			if (MTAPI.hsIsConnect())
				MTAPI.hsCloseConnection();

			//作業用領域
			if (getMFileList != IntPtr.Zero)
			{
				// Zeroing marks the buffer as released, so the IntPtr.Zero check guards any later
				// use. The port is closed after this and the temp folder deleted last.
				Marshal.FreeHGlobal(getMFileList);
				getMFileList = IntPtr.Zero;
			}

			//ポート閉じ
			MTAPI.hsClose();

			//テンポラリファイル
			InitTempFolder(true);
		}

		//テンポラリフォルダ初期化
		private void InitTempFolder()
		{
			// Clearing mode: the folder is kept and only its contents go.
			InitTempFolder(false);
		}
		/// <summary>
		/// With del false, creates TempFolder if it is missing, or else deletes every subfolder and
		/// file inside it. With del true, removes the folder and its contents, and does nothing
		/// when it is already gone.
		/// </summary>
		private void InitTempFolder(bool del)
		{
			System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(TempFolder);
			if (!info.Exists)
			{
				if (!del)
				{
					info.Create();
				}
			}
			else
			{
				if (del)
				{
					info.Delete(true);
				}
				else
				{
					System.IO.DirectoryInfo[] infos = info.GetDirectories();
					foreach (System.IO.DirectoryInfo dir in infos)
					{
						dir.Delete(true);
					}
					System.IO.FileInfo[] infof = info.GetFiles();
					foreach (System.IO.FileInfo file in infof)
					{
						file.Delete();
					}
				}
			}
		}
		/// <summary>
		/// Clearing mode for a subfolder of TempFolder. Callers pass names with a trailing
		/// backslash, matching the path they then give hsSetTempDirectory.
		/// </summary>
		private void InitTempFolder(string sub)
		{
			System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(TempFolder + sub);
			if (!info.Exists)
			{
				info.Create();
			}
			else
			{
				System.IO.DirectoryInfo[] infos = info.GetDirectories();
				foreach (System.IO.DirectoryInfo dir in infos)
				{
					dir.Delete(true);
				}
				System.IO.FileInfo[] infof = info.GetFiles();
				foreach (System.IO.FileInfo file in infof)
				{
					file.Delete();
				}
			}
		}

		//通信開始時の使用不能設定
		private void StartInit()
		{
			// The tree stays enabled; tvFolder_BeforeSelect cancels folder changes while the
			// library is busy instead. The block after the switch in MainForm_MTAPIEvent
			// re-enables these controls at Idle.
			lvFile.Enabled = false;
			btnRefresh.Enabled = false;
			btnConnect.Enabled = false;
			btnAbout.Enabled = false;
		}

		//暗証番号が未入力の場合は入力を求める
		private void InputSecNum()
		{
			// Prompts only when nothing is cached, so one entry serves all later operations.
			// Callers then pass tbSecNum.Text to hsSetSecNumEx.
			if (tbSecNum.Text == "")
			{
				SecNumDlg dlg = new SecNumDlg();
				dlg.ShowDialog();
				tbSecNum.Text = dlg.GetSecNum();
			}
		}

		//Wait（スリープしつつDoEvents）
		private void Wait(int time)
		{
			// Sleeps in 100 ms steps and pumps messages between them, so the window and MTAPI
			// messages keep being handled. The time rounds up to whole steps: Wait(250) takes
			// three steps, about 300 ms.
			int i;
			for (i = 0; i < time; i += 100)
			{
				System.Threading.Thread.Sleep(100);
				Application.DoEvents();
			}
		}

		//リストビューにファイルを追加
		private ListViewItem AddFile(MTAPI.PFCPFileList file)
		{
			// Builds one Details row whose six cells follow the column order from chFileName to
			// chCreate. Callers store the entry in the returned item's Tag.
			string upt;
			string crt;

			// Dates are written with zero-padded two-digit fields, so month 3 becomes 03月. A Year
			// of 0 or less leaves the cell empty.
			upt = "";
			if (file.UpdatedDate.Year > 0)
			{
				upt += file.UpdatedDate.Year.ToString() + "年";
				upt += (file.UpdatedDate.Month > 9 ? "" : "0") + file.UpdatedDate.Month.ToString() + "月";
				upt += (file.UpdatedDate.Day > 9 ? "" : "0") + file.UpdatedDate.Day.ToString() + "日";
				upt += (file.UpdatedDate.Hour > 9 ? "" : "0") + file.UpdatedDate.Hour.ToString() + "時";
				upt += (file.UpdatedDate.Minute > 9 ? "" : "0") + file.UpdatedDate.Minute.ToString() + "分";
				upt += (file.UpdatedDate.Second > 9 ? "" : "0") + file.UpdatedDate.Second.ToString() + "秒";
			}
			crt = "";
			if (file.CreatedDate.Year > 0)
			{
				crt += file.CreatedDate.Year.ToString() + "年";
				crt += (file.CreatedDate.Month > 9 ? "" : "0") + file.CreatedDate.Month.ToString() + "月";
				crt += (file.CreatedDate.Day > 9 ? "" : "0") + file.CreatedDate.Day.ToString() + "日";
				crt += (file.CreatedDate.Hour > 9 ? "" : "0") + file.CreatedDate.Hour.ToString() + "時";
				crt += (file.CreatedDate.Minute > 9 ? "" : "0") + file.CreatedDate.Minute.ToString() + "分";
				crt += (file.CreatedDate.Second > 9 ? "" : "0") + file.CreatedDate.Second.ToString() + "秒";
			}

			// A FileSize of 0 shows ---, and 1234 shows 1234 byte. Any nonzero Protect marks the
			// row as protected, and the drag and delete code skip such rows.
			return lvFile.Items.Add(new ListViewItem(new string[]{
				file.FileName,
				file.Title,
				file.FileSize > 0 ? file.FileSize.ToString() + " byte" : "---",
				file.Protect == 0 ? "" : "プロテクト",
				upt,
				crt,
			}));
		}

		//MTAPIウィンドウメッセージ処理
		void MainForm_MTAPIEvent(object sender, MTAPIEventArgs e)
		{
			// LPARAM carries two 16-bit progress numbers, low half shown first: 0x00400010
			// displays 16/64. The success branches instead read all of LPARAM as the count of
			// entries returned.
			UInt16 ln = (UInt16)(e.LPARAM);
			UInt16 wn = (UInt16)(e.LPARAM >> 16);
			switch ((MTAPI.MESSAGE)e.WPARAM)
			{
			// A new file begins, so n advances. Delete progress shows only the file count, without
			// the two numbers.
			case MTAPI.MESSAGE.ER_PFCP_STARTSEND: //送信開始
				n++;
				if (RunType == RUN_TYPE.DelFiles)
					tsslStatus.Text = n.ToString() + "ファイル目";
				else
					tsslStatus.Text = n.ToString() + "ファイル目：" + ln.ToString() + "/" + wn.ToString();
				break;
			case MTAPI.MESSAGE.ER_PFCP_SENDING: //送信中
			case MTAPI.MESSAGE.ER_PFCP_ENDSEND: //送信終了
				if (RunType == RUN_TYPE.DelFiles)
					tsslStatus.Text = n.ToString() + "ファイル目";
				else
					tsslStatus.Text = n.ToString() + "ファイル目：" + ln.ToString() + "/" + wn.ToString();
				break;
			// While a list is being fetched, each received item is counted as a folder.
			case MTAPI.MESSAGE.ER_PFCP_STARTRECEIVE: //受信開始
				n++;
				if (RunType == RUN_TYPE.GetList)
					tsslStatus.Text = n.ToString() + "フォルダ目：" + ln.ToString() + "/" + wn.ToString();
				else
					tsslStatus.Text = n.ToString() + "ファイル目：" + ln.ToString() + "/" + wn.ToString();
				break;
			case MTAPI.MESSAGE.ER_PFCP_RECEIVING: //受信中
			case MTAPI.MESSAGE.ER_PFCP_ENDRECEIVE: //受信終了
				if (RunType == RUN_TYPE.GetList)
					tsslStatus.Text = n.ToString() + "フォルダ目：" + ln.ToString() + "/" + wn.ToString();
				else
					tsslStatus.Text = n.ToString() + "ファイル目：" + ln.ToString() + "/" + wn.ToString();
				break;
			case MTAPI.MESSAGE.ER_PFCP_SETTING:
				tsslStatus.Text = "通信設定中：" + ln.ToString() + "/" + wn.ToString();
				break;
			case MTAPI.MESSAGE.ER_PFCP_RECEIVEFILEINFO:
				tsslStatus.Text = "ファイル情報取得中：" + ln.ToString() + "/" + wn.ToString();
				break;
			case MTAPI.MESSAGE.ER_PFCP_SUCCESS: //処理成功
			case MTAPI.MESSAGE.ER_PFCP_KC_SUCCESS:
				//処理種別により分岐
				if (RunType == RUN_TYPE.OpenConnection)
				{
					//ルートフォルダが未開設
					if (tvFolder.SelectedNode == null)
					{
						//無階層
						if (CelType == CEL_TYPE.Tree)
						{
							// Tree mode with nothing selected: fetch the root listing, which the
							// GetList branch turns into top-level folder nodes.
							MTAPI.PFCPFileList folder = new MTAPI.PFCPFileList();
							MTAPI.hsSetPath(ref folder);
							RunType = RUN_TYPE.GetList;
							n = 0;
							if (MTAPI.hsStartGetFileList(getMFileList, MAX_FILE_NUM))
							{
								StartInit();
							}
							else
							{
								RunType = RUN_TYPE.Idle;
							}
						}
						//フラット階層or固定階層
						else if (CelType == CEL_TYPE.List || CelType == CEL_TYPE.Type)
						{
							// List and Type nodes already exist, so the first is selected and
							// btnRefresh_Click fetches its contents. RunType goes to Idle before
							// that call sets the fetch it starts.
							tvFolder.SelectedNode = tvFolder.Nodes[0];
							RunType = RUN_TYPE.Idle;
							btnRefresh_Click(btnRefresh, new EventArgs());
						}
					}
					//ルートフォルダが開設しているので問題無し
					else
					{
						//フラット階層or固定階層は自分でファイルリスト再取得
						if (CelType == CEL_TYPE.List || CelType == CEL_TYPE.Type)
						{
							RunType = RUN_TYPE.Idle;
							btnRefresh_Click(btnRefresh, new EventArgs());
						}
						//無階層
						else
						{
							// A Tree folder that is already selected keeps its current listing;
							// the branch only returns to Idle.
							RunType = RUN_TYPE.Idle;
						}
					}
				}
				else if (RunType == RUN_TYPE.GetList)
				{
					// The view is rebuilt only when entries came back. With LPARAM 0 the list is
					// just cleared, and the node's cached array stays as it was.
					RunType = RUN_TYPE.Idle;
					lvFile.Items.Clear();
					btnDelete.Enabled = false;
					if (e.LPARAM > 0)
					{
						// The array holds every returned entry, including those not shown below,
						// because it becomes the node's cache.
						MTAPI.PFCPFileList[] files = new MTAPI.PFCPFileList[e.LPARAM];

						TreeNodeCollection nodes;
						if (tvFolder.SelectedNode == null)
						{
							nodes = tvFolder.Nodes;
						}
						else
						{
							nodes = tvFolder.SelectedNode.Nodes;
						}

						//無階層
						if (CelType == CEL_TYPE.Tree)
						{
							// Entry 0 is kept out of the view and later serves as files[0], the
							// folder that drag, delete and refresh pass to hsSetPath. Each later
							// entry with no FileName becomes a child node whose Tag is a
							// one-element array; tvFolder_AfterSelect reads one element as a
							// folder not yet listed. Named entries become rows.
							nodes.Clear();
							for (long i = 0, j = (long)getMFileList; i < e.LPARAM; i++)
							{
								files[i] = (MTAPI.PFCPFileList)Marshal.PtrToStructure((IntPtr)j, typeof(MTAPI.PFCPFileList));
								if (i > 0)
								{

									if (files[i].FileName == "" || files[i].FileName == null)
									{
										// Only the last path part is shown, split on either slash:
										// root/Photo gives Photo.
										string[] dr = files[i].FolderName.Split('\\', '/');
										TreeNode tn = new TreeNode(dr[dr.Length - 1]);
										nodes.Add(tn);
										tn.Tag = new MTAPI.PFCPFileList[] { files[i] };
									}
									else
									{
										ListViewItem lv = AddFile(files[i]);
										lv.Tag = files[i];
									}
								}
								// Entries lie back to back, so the read address advances by one
								// marshalled entry size each step.
								j += Marshal.SizeOf(typeof(MTAPI.PFCPFileList));
							}
						}
						//フラット階層
						else if (CelType == CEL_TYPE.List)
						{
							// List mode has no subfolders: only named entries are shown, but all
							// of them are cached.
							for (long i = 0, j = (long)getMFileList; i < e.LPARAM; i++)
							{
								files[i] = (MTAPI.PFCPFileList)Marshal.PtrToStructure((IntPtr)j, typeof(MTAPI.PFCPFileList));
								if (files[i].FileName != "" && files[i].FileName != null)
								{
									ListViewItem lv = AddFile(files[i]);
									lv.Tag = files[i];
								}
								j += Marshal.SizeOf(typeof(MTAPI.PFCPFileList));
							}
						}

						// After a root fetch the first new node is selected, which raises
						// AfterSelect and fetches that folder. Otherwise the array becomes the
						// selected node's cache, so reselecting it shows entries 1 onward without
						// a new fetch.
						if (tvFolder.SelectedNode == null)
						{
							if (tvFolder.Nodes != null && tvFolder.Nodes.Count > 0)
							{
								tvFolder.SelectedNode = tvFolder.Nodes[0];
							}
						}
						else
						{
							tvFolder.SelectedNode.Tag = files;
						}
					}
				}
				else if (RunType == RUN_TYPE.GetPic || RunType == RUN_TYPE.GetMelody || RunType == RUN_TYPE.GetMovie)
				{
					// f picks the node the fetch belongs to: 0 pictures, 1 ringtones, 2 movies,
					// matching the order the nodes were added.
					int f = 0;
					MTAPI.PFCPFileList[] files = new MTAPI.PFCPFileList[e.LPARAM];

					if (RunType == RUN_TYPE.GetPic)
						f = 0;
					else if (RunType == RUN_TYPE.GetMelody)
						f = 1;
					else if (RunType == RUN_TYPE.GetMovie)
						f = 2;

					RunType = RUN_TYPE.Idle;
					lvFile.Items.Clear();
					for (long i = 0, j = (long)getMFileList; i < e.LPARAM; i++)
					{
						files[i] = (MTAPI.PFCPFileList)Marshal.PtrToStructure((IntPtr)j, typeof(MTAPI.PFCPFileList));
						if (files[i].FileName != "" && files[i].FileName != null)
						{
							ListViewItem lv = AddFile(files[i]);
							lv.Tag = files[i];
						}
						j += Marshal.SizeOf(typeof(MTAPI.PFCPFileList));
					}
					// Caching on the node lets tvFolder_AfterSelect show the list again;
					// btnRefresh_Click is what refetches it.
					tvFolder.Nodes[f].Tag = files;
				}
				else if (RunType == RUN_TYPE.PutFiles || RunType == RUN_TYPE.DelFiles)
				{
					//接続確認
					if (!MTAPI.hsIsConnect())
					{
						// When hsIsConnect reports no connection, Wait(3000) pauses about three
						// seconds while still pumping messages. Then the list for the current path
						// is fetched again to show the change.
						Wait(3000);
					}
					//自動再取得
					RunType = RUN_TYPE.GetList;
					n = 0;
					if (MTAPI.hsStartGetFileList(getMFileList, MAX_FILE_NUM))
					{
						StartInit();
					}
					else
					{
						RunType = RUN_TYPE.Idle;
					}
				}

				//ステータスを終了に
				tsslStatus.Text = "";
				break;
			// Each failure returns to Idle, which lets the block after the switch unlock the
			// controls.
			case MTAPI.MESSAGE.ER_PFCP_KC_COMERROR:
				tsslStatus.Text = "通信エラー(再度実行してみてください)。";
				RunType = RUN_TYPE.Idle;
				break;
			case MTAPI.MESSAGE.ER_PFCP_CANCEL:
			case MTAPI.MESSAGE.ER_PFCP_KC_CANCEL:
				tsslStatus.Text = "通信を中断しました。";
				RunType = RUN_TYPE.Idle;
				break;
			case MTAPI.MESSAGE.ER_PFCP_STOP:
				tsslStatus.Text = "通信が中断されました。";
				RunType = RUN_TYPE.Idle;
				break;
			case MTAPI.MESSAGE.ER_PFCP_TIMEOUT:
				tsslStatus.Text = "通信がタイムアウトしました。";
				RunType = RUN_TYPE.Idle;
				break;
			case MTAPI.MESSAGE.ER_PFCP_BADMODEL:
				tsslStatus.Text = "携帯の機種が間違っています。";
				RunType = RUN_TYPE.Idle;
				break;
			case MTAPI.MESSAGE.ER_PFCP_COMERROR:
				tsslStatus.Text = "通信エラー。";
				RunType = RUN_TYPE.Idle;
				break;
			case MTAPI.MESSAGE.ER_PFCP_MEMERROR:
				tsslStatus.Text = "メモリの確保に失敗しました。";
				RunType = RUN_TYPE.Idle;
				break;
			case MTAPI.MESSAGE.ER_PFCP_BADCODE:
				tsslStatus.Text = "暗証番号が違います。";
				RunType = RUN_TYPE.Idle;
				break;
			case MTAPI.MESSAGE.ER_PFCP_FILEERROR:
				tsslStatus.Text = "ファイルの読み込みに失敗しました。";
				RunType = RUN_TYPE.Idle;
				break;
			// These prompts wait for input on the handset, so RunType is left unchanged and the
			// controls stay locked.
			case MTAPI.MESSAGE.ER_PFCP_NEEDOPARATION:
				tsslStatus.Text = "通信を続けるには携帯の操作が必要です。";
				break;
			case MTAPI.MESSAGE.ER_PFCP_INPUTPASSWORD:
				tsslStatus.Text = "暗証番号を携帯に入力してください。";
				break;
			case MTAPI.MESSAGE.ER_PFCP_INPUTVALIDATION:
				tsslStatus.Text = "認証番号(0000)を携帯に入力してください。";
				break;
			case MTAPI.MESSAGE.ER_PFCP_INPUTPASSVALID:
				tsslStatus.Text = "暗証番号・認証番号(0000)を携帯に入力してください。";
				break;
			default:
				// An unlisted code counts as an error only when its top four bits are zero; any
				// other unlisted code leaves the state alone.
				if ((e.WPARAM & 0xF000) == 0x0000)
				{
					tsslStatus.Text = "不明なエラー。";
					RunType = RUN_TYPE.Idle;
				}
				break;
			}

			//処理が無い場合フォームの状態を戻す
			if ((e.WPARAM & 0xF000) == 0x0000 || (e.WPARAM & 0xFF00) == 0x1F00)
			{
				// Runs for codes with zero top bits or a high byte of 0x1F. Controls unlock only
				// if RunType ended at Idle, so a success that at once started a follow-up fetch
				// keeps them locked. btnConnect returns only while disconnected on devices with a
				// connection step.
				if (RunType == RUN_TYPE.Idle)
				{
					lvFile.Enabled = true;
					if (tvFolder.SelectedNode != null)
					{
						btnRefresh.Enabled = true;
					}
					if (!MTAPI.hsIsConnect() && MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_OpenConnection))
					{
						btnConnect.Enabled = true;
					}

					btnAbout.Enabled = true;
				}
			}
		}

		//フォルダ選択前
		private void tvFolder_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			//処理中はキャンセル
			if (MTAPI.hsIsBusy())
			{
				// Blocking the change keeps a folder click from starting a second operation on the
				// shared buffer.
				e.Cancel = true;
			}
		}
		//フォルダ選択後
		private void tvFolder_AfterSelect(object sender, TreeViewEventArgs e)
		{
			//リフレッシュボタン有効に
			btnRefresh.Enabled = true;

			//Tagには取得済みファイルリストが入っている
			if (e.Node.Tag == null)
			{
				// データフォルダは未取得
				if (CelType == CEL_TYPE.Type)
				{
					//ピクチャー
					if (e.Node == tvFolder.Nodes[0])
					{
						// Only Type mode fetches here for a node without a cache; in List mode the
						// user refreshes. Each category asks for the PIN if needed, empties its
						// temp subfolder, and points the library there before starting.
						RunType = RUN_TYPE.GetPic;
						n = 0;
						if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetAllPictures))
						{
							InputSecNum();
							MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
						}

						InitTempFolder("Pictures\\");
						MTAPI.hsSetTempDirectory(TempFolder + "Pictures\\");
						if (MTAPI.hsStartGetAllPictures(getMFileList, MAX_FILE_NUM))
						{
							StartInit();
						}
						else
						{
							RunType = RUN_TYPE.Idle;
						}
					}
					//メロディ
					else if (e.Node == tvFolder.Nodes[1])
					{
						RunType = RUN_TYPE.GetMelody;
						n = 0;
						if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetAllRingtones))
						{
							InputSecNum();
							MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
						}

						InitTempFolder("Ringtones\\");
						MTAPI.hsSetTempDirectory(TempFolder + "Ringtones\\");
						if (MTAPI.hsStartGetAllRingtones(getMFileList, MAX_FILE_NUM))
						{
							StartInit();
						}
						else
						{
							RunType = RUN_TYPE.Idle;
						}
					}
					//ムービー
					else if (e.Node == tvFolder.Nodes[2])
					{
						RunType = RUN_TYPE.GetMovie;
						n = 0;
						if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetAllMovies))
						{
							InputSecNum();
							MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
						}

						InitTempFolder("Movies\\");
						MTAPI.hsSetTempDirectory(TempFolder + "Movies\\");
						if (MTAPI.hsStartGetAllMovies(getMFileList, MAX_FILE_NUM))
						{
							StartInit();
						}
						else
						{
							RunType = RUN_TYPE.Idle;
						}
					}
				}
			}

			//Tagに取得済みファイルリストが入っている
			else
			{
				// In Tree mode, more than one element means the folder has been listed, so entries
				// from 1 onward are shown. A single element is the entry stored when the folder
				// was found, and it is passed to hsSetPath before fetching the folder's contents.
				MTAPI.PFCPFileList[] files = (MTAPI.PFCPFileList[])e.Node.Tag;

				//無階層
				if (CelType == CEL_TYPE.Tree)
				{
					if (files.Length > 1)
					{
						//フォルダ内のファイルのみ表示
						lvFile.Items.Clear();
						btnDelete.Enabled = false;

						for (int i = 1; i < files.Length; i++)
						{
							if (files[i].FileName != "" && files[i].FileName != null)
							{
								ListViewItem lv = AddFile(files[i]);
								lv.Tag = files[i];
							}
						}
					}
					else
					{
						MTAPI.hsSetPath(ref files[0]);
						RunType = RUN_TYPE.GetList;
						this.n = 0;
						if (MTAPI.hsStartGetFileList(getMFileList, MAX_FILE_NUM))
						{
							StartInit();
						}
						else
						{
							RunType = RUN_TYPE.Idle;
						}
					}
				}
					//フラット階層or固定階層
				else if (CelType == CEL_TYPE.List || CelType == CEL_TYPE.Type)
				{
					// List and Type caches have no folder entry, so every named entry from index 0
					// is shown.
					lvFile.Items.Clear();
					btnDelete.Enabled = false;

					for (int i = 0; i < files.Length; i++)
					{
						if (files[i].FileName != "" && files[i].FileName != null)
						{
							ListViewItem lv = AddFile(files[i]);
							lv.Tag = files[i];
						}
					}
				}
			}
		}

		//無階層時のみ、フォルダツリーが空になるとリフレッシュ不可
		private void tvFolder_ControlRemoved(object sender, ControlEventArgs e)
		{
			// A refresh needs a selected node, so the button is disabled while none is selected.
			if (tvFolder.SelectedNode == null)
			{
				btnRefresh.Enabled = false;
			}
		}

		//ドラッグ中
		private void lvFile_DragEnter(object sender, DragEventArgs e)
		{
			//非処理中、かつ、フォルダ選択済み、かつ、ファイルドロップ
			if (MTAPI.hsIsBusy())
			{
				// Drops are refused during a transfer and when no folder is selected. Only
				// FileDrop data is accepted, as a copy.
				e.Effect = DragDropEffects.None;
				return;
			}
			if (tvFolder.SelectedNode == null)
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		//ドロップ時
		private void lvFile_DragDrop(object sender, DragEventArgs e)
		{
			//ファイルドロップ
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// The dropped paths are joined into one string for hsStartPutFiles, with a single
				// \n between each pair and none after the last.
				int i = 0;
				string files = "";

				foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop))
				{
					if (i > 0)
                        files += "\n";
					files += file;
					i++;
				}

				//転送
				if (i > 0)
				{
					//フォルダ情報
					if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_SetPath))
					{
						// The target is the selected node's files[0], or the default root entry
						// when nothing is selected. On devices without hsSetPath no folder is set.
						MTAPI.PFCPFileList folder = new MTAPI.PFCPFileList();
						if (tvFolder.SelectedNode != null)
						{
							MTAPI.PFCPFileList[] folderFiles = (MTAPI.PFCPFileList[])tvFolder.SelectedNode.Tag;
							folder = folderFiles[0];
						}
						MTAPI.hsSetPath(ref folder);
					}
					//暗証番号
					if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartPutFiles))
					{
						InputSecNum();
						MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
					}
					//転送開始
					RunType = RUN_TYPE.PutFiles;
					n = 0;
					// On success, the PutFiles branch of MainForm_MTAPIEvent fetches the list
					// again.
					if (MTAPI.hsStartPutFiles(files))
					{
						StartInit();
					}
					else
					{
						RunType = RUN_TYPE.Idle;
					}
				}
			}
		}

		//ドラッグ開始時
		private void lvFile_ItemDrag(object sender, ItemDragEventArgs e)
		{
			//無階層orフラット階層
			if (CelType == CEL_TYPE.Tree || CelType == CEL_TYPE.List)
			{
				//テンポラリフォルダ初期化
				InitTempFolder();
				
				//選択ファイル群からプロテクト無しを抽出＆PFCPFileListにローカルファイル格納
				int n = 0;
				// Characters not allowed in Windows file names become underscores, so a:b?.jpg is
				// saved as a_b_.jpg in TempFolder.
				System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[\\*\\?<>\\\\/\":\\|]");
				// fa is sized for every selected row, but protected rows are skipped, so only the
				// first n slots fill; faf below trims it to n.
				string[] fa = new string[lvFile.SelectedIndices.Count];
				// One download request per unprotected row is written into the shared buffer, each
				// carrying the local path to save to.
				long j = (long)getMFileList;
				for (int i = 0; i < lvFile.SelectedIndices.Count; i++)
				{
					int k = lvFile.SelectedIndices[i];
					MTAPI.PFCPFileList file = (MTAPI.PFCPFileList)lvFile.Items[k].Tag;
					if(file.Protect == 0)
					{
						fa[n] = TempFolder + reg.Replace(lvFile.Items[k].SubItems[0].Text, "_");
						file.LocalFileName = fa[n];
						// With false, the slot is overwritten without freeing anything it held
						// before.
						Marshal.StructureToPtr(file, (IntPtr)j, false);
						j += Marshal.SizeOf(typeof(MTAPI.PFCPFileList));
						n++;
					}
				}
                //転送
                if (n > 0)
                {
					//フォルダ情報
					if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_SetPath))
					{
						MTAPI.PFCPFileList folder = new MTAPI.PFCPFileList();
						if (tvFolder.SelectedNode != null)
						{
							MTAPI.PFCPFileList[] folderFiles = (MTAPI.PFCPFileList[])tvFolder.SelectedNode.Tag;
							folder = folderFiles[0];
						}
						MTAPI.hsSetPath(ref folder);
					}
					//暗証番号
					if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetFiles))
					{
						InputSecNum();
						MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
					}
					//転送開始
					RunType = RUN_TYPE.GetFiles;
					this.n = 0;
					// hsStartGetFiles gets the number of requests written, not the buffer
					// capacity. The drag starts at once with the temp paths, and
					// lvFile_QueryContinueDrag holds the drop until the library is no longer busy.
					if (MTAPI.hsStartGetFiles(getMFileList, n))
					{
						string[] faf = new string[n];
						Array.Copy(fa, faf, n);
						DataObject data = new DataObject(DataFormats.FileDrop, faf);
						lvFile.DoDragDrop(data, DragDropEffects.Copy);
					}
					else
					{
						RunType = RUN_TYPE.Idle;
					}
				}
                else
                {
                    // Shown when no selected row is unprotected, including when nothing is
                    // selected.
                    tsslStatus.Text = "コピー可能なファイルが選択されていません。";
                }
			}
			//固定階層
			else if (CelType == CEL_TYPE.Type)
			{
				// No transfer starts here. Each row's LocalFileName from the category fetch, which
				// ran with the temp directory set to that category's subfolder, goes to the drag
				// as it is, protected rows included.
				int i, k;

				//選択ファイルからテンポラリフォルダのファイルを参照
				string[] fa = new string[lvFile.SelectedIndices.Count];
				for (i = 0; i < lvFile.SelectedIndices.Count; i++)
				{
					k = lvFile.SelectedIndices[i];
					MTAPI.PFCPFileList file = (MTAPI.PFCPFileList)lvFile.Items[k].Tag;
					fa[i] = file.LocalFileName;
				}
				//ドラッグ開始
				DataObject data = new DataObject(DataFormats.FileDrop, fa);
				lvFile.DoDragDrop(data, DragDropEffects.Copy);
			}
		}

		//ドロップ終了時
		private void lvFile_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			//ドロップ時
			if (e.Action == DragAction.Drop)
			{
				// On drop, messages keep being pumped until hsIsBusy reports idle, so the drop
				// does not complete while the download is still running.
				while (MTAPI.hsIsBusy())
				{
					System.Threading.Thread.Sleep(100);
					Application.DoEvents();
				}
			}
			//ドロップエリア外へ動いて取り消しちゃったら
			else if (e.Action == DragAction.Cancel && MTAPI.hsIsBusy())
			{
				// A drag cancelled while the download still runs stops it with hsStopGet.
				MTAPI.hsStopGet();
			}
		}

        //選択変更時
        private void lvFile_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			// Changes during a transfer are ignored, leaving the status and delete button as the
			// operation set them. Delete is enabled only in Tree or List mode on devices that
			// support hsStartDeleteFiles, and only when a selected row is unprotected.
			if(!MTAPI.hsIsBusy())
			{
				tsslStatus.Text = "";

				//無階層orフラット階層
				if (CelType == CEL_TYPE.Tree || CelType == CEL_TYPE.List)
				{
					//個別削除対応
					if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartDeleteFiles))
					{
						//選択ファイルからプロテクト無しを選ぶ
						int n = 0;
						for (int i = 0; i < lvFile.SelectedIndices.Count; i++)
						{
							int k = lvFile.SelectedIndices[i];
							MTAPI.PFCPFileList file = (MTAPI.PFCPFileList)lvFile.Items[k].Tag;
							if(file.Protect == 0)
							{
								n++;
							}
						}
						if (n > 0)
						{
							btnDelete.Enabled = true;
						}
						else
						{
							btnDelete.Enabled = false;
						}
					}
					else
					{
						btnDelete.Enabled = false;
					}
				}
				else
				{
					btnDelete.Enabled = false;
				}
			}
		}

		//削除ボタン
		private void btnDelete_Click(object sender, EventArgs e)
		{
			//無階層orフラット階層
			if (CelType == CEL_TYPE.Tree || CelType == CEL_TYPE.List)
			{
				//個別削除対応
				if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_StartDeleteFiles))
				{
					//選択ファイルからプロテクト無しを抽出＆PFCPFileListに格納
					int n = 0;
					// Unprotected selected entries are packed into the shared buffer as in the
					// drag code, and their count, not MAX_FILE_NUM, goes to hsStartDeleteFiles.
					long j = (long)getMFileList;
					for (int i = 0; i < lvFile.SelectedIndices.Count; i++)
					{
						int k = lvFile.SelectedIndices[i];
						MTAPI.PFCPFileList file = (MTAPI.PFCPFileList)lvFile.Items[k].Tag;
						if(file.Protect == 0)
						{
							Marshal.StructureToPtr(file, (IntPtr)j, false);
							j += Marshal.SizeOf(typeof(MTAPI.PFCPFileList));
							n++;
						}
					}
                    //転送
                    if (n > 0)
                    {
						//フォルダ情報
						if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_SetPath))
						{
							MTAPI.PFCPFileList folder = new MTAPI.PFCPFileList();
							if (tvFolder.SelectedNode != null)
							{
								MTAPI.PFCPFileList[] folderFiles = (MTAPI.PFCPFileList[])tvFolder.SelectedNode.Tag;
								folder = folderFiles[0];
							}
							MTAPI.hsSetPath(ref folder);
						}
						//暗証番号
						if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartDeleteFiles))
						{
							InputSecNum();
							MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
						}
						//削除開始
						RunType = RUN_TYPE.DelFiles;
						this.n = 0;
						// On success, the DelFiles branch of MainForm_MTAPIEvent fetches the list
						// again.
						if (MTAPI.hsStartDeleteFiles(getMFileList, n))
						{
							StartInit();
						}
						else
						{
							RunType = RUN_TYPE.Idle;
						}
					}
                    else
                    {
                        tsslStatus.Text = "削除可能なファイルが選択されていません。";
                    }
				}
			}
		}

		//リフレッシュボタン
		private void btnRefresh_Click(object sender, EventArgs e)
		{
			//無階層orフラット階層
			if (CelType == CEL_TYPE.Tree || CelType == CEL_TYPE.List)
			{
				//フォルダ情報
				if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_SetPath))
				{
					// Tree and List mode list the selected folder again, or the root when none is
					// selected. The GetList branch then rebuilds the view and the node's cache.
					MTAPI.PFCPFileList folder = new MTAPI.PFCPFileList();
					if (tvFolder.SelectedNode != null)
					{
						MTAPI.PFCPFileList[] folderFiles = (MTAPI.PFCPFileList[])tvFolder.SelectedNode.Tag;
						folder = folderFiles[0];
					}
					MTAPI.hsSetPath(ref folder);
				}
				//暗証番号
				if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartDeleteFiles))
				{
					InputSecNum();
					MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
				}
				//ファイルリスト取得開始
				RunType = RUN_TYPE.GetList;
				n = 0;
				if (MTAPI.hsStartGetFileList(getMFileList, MAX_FILE_NUM))
				{
					StartInit();
				}
				else
				{
					RunType = RUN_TYPE.Idle;
				}
			}
			//固定階層
			else if(CelType == CEL_TYPE.Type)
			{
				// ピクチャー選択
				if (tvFolder.SelectedNode == tvFolder.Nodes[0])
				{
					// Type mode fetches the selected category again, as tvFolder_AfterSelect does
					// for an uncached node, emptying its temp subfolder first.
					RunType = RUN_TYPE.GetPic;
					n = 0;
					if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetAllPictures))
					{
						InputSecNum();
						MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
					}

					InitTempFolder("Pictures\\");
					MTAPI.hsSetTempDirectory(TempFolder + "Pictures\\");
					if (MTAPI.hsStartGetAllPictures(getMFileList, MAX_FILE_NUM))
					{
						StartInit();
					}
					else
					{
						RunType = RUN_TYPE.Idle;
					}
				}
				// ベルトーン選択
				else if (tvFolder.SelectedNode == tvFolder.Nodes[1])
				{
					RunType = RUN_TYPE.GetMelody;
					n = 0;
					if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetAllRingtones))
					{
						InputSecNum();
						MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
					}

					InitTempFolder("Ringtones\\");
					MTAPI.hsSetTempDirectory(TempFolder + "Ringtones\\");
					if (MTAPI.hsStartGetAllRingtones(getMFileList, MAX_FILE_NUM))
					{
						StartInit();
					}
					else
					{
						RunType = RUN_TYPE.Idle;
					}
				}
				// ムービー選択
				else if (tvFolder.SelectedNode == tvFolder.Nodes[2])
				{
					RunType = RUN_TYPE.GetMovie;
					n = 0;
					if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_StartGetAllMovies))
					{
						InputSecNum();
						MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
					}

					InitTempFolder("Movies\\");
					MTAPI.hsSetTempDirectory(TempFolder + "Movies\\");
					if (MTAPI.hsStartGetAllMovies(getMFileList, MAX_FILE_NUM))
					{
						StartInit();
					}
					else
					{
						RunType = RUN_TYPE.Idle;
					}
				}
			}
		}

		//接続ボタン
		private void btnConnect_Click(object sender, EventArgs e)
		{
			//暗証番号が必要な場合
			if (MTAPI.hsCanUseFunctionE(MTAPI.FUNCTION.HS_MT_OpenConnection))
			{
				// Reuses the PIN already in tbSecNum without prompting. Completion returns through
				// the OpenConnection branch of MainForm_MTAPIEvent, which refreshes the selected
				// node in List and Type mode.
				if (MTAPI.hsNeedSecNumE(MTAPI.FUNCTION.HS_MT_OpenConnection))
				{
					MTAPI.hsSetSecNumEx(Convert.ToInt32(tbSecNum.Text), tbSecNum.Text.Length);
				}

				RunType = RUN_TYPE.OpenConnection;

				//接続開始
				if (MTAPI.hsOpenConnection())
				{
					StartInit();
				}
				else
				{
					RunType = RUN_TYPE.Idle;
				}
			}
		}

		//バージョンボタン
		private void btnAbout_Click(object sender, EventArgs e)
		{
			// Shown modally with this form as owner.
			AboutForm ab = new AboutForm();
			ab.ShowDialog(this);
		}
		#endregion

	}
}
