/*
 * Shows the user's rights in a list view and offers import, options and online-update actions.
 * Init loads the list from the shared CertCenter, disables the import, options and update buttons,
 * and starts ControlEnable. ControlEnable re-enables those buttons once EPLicense's background
 * download has set CertFactory.isDownloadEnd. Every list refresh goes through RefreshList, which
 * reloads the rights and marks the refresh with CertCenter.RefreshSign. The update button fetches
 * the certificate online by setting the static CertFactory.manualDownloadSign around a
 * CertCenter.Init call.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using com.obvolor.CALVORIX.PlugInterface;
using com.obvolor.CALVORIX.EPLicense.Log;
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;
using com.obvolor.CALVORIX.EPLicense.Logical;
using com.obvolor.CALVORIX.EPLicense.Data;

namespace com.obvolor.CALVORIX.EPLicense.View
{
	/// <summary>
	/// EPLicenseMainFrm 的摘要说明。
	/// </summary>
	public class EPLicenseMainFrm : System.Windows.Forms.Form
	{
		private IMainHandler CALVORIXService;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private int m_ptrHSE;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button4;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Path of the last file chosen for import.
		/// </summary>
		private string m_strCAFileName="";
		/// <summary>
		/// Replaced in the constructor by the instance the plugin passes in.
		/// </summary>
		private CertCenter m_objCertCenter= new CertCenter();
		private IInitPara m_objPara = null;
		public EPLicenseMainFrm(IMainHandler epcfservice,CertCenter CertCenter)
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
			CALVORIXService=epcfservice;
			m_objCertCenter=CertCenter;
		}

		/// <summary>
		/// Must be called before ShowDialog, because the button handlers rely on m_objPara and
		/// ControlEnable relies on the handle created here.
		/// </summary>
		public void Init(IInitPara Para)
		{
			try
			{
				m_objPara = Para;
				m_objCertCenter.Init(Para);
				RefreshList();
                // Kept off until the background download finishes.
                this.button1.Enabled = false;
                this.button2.Enabled = false;
                this.button4.Enabled = false;
                // 先创建窗体句柄，线程才能把启用按钮交回窗体的线程
                this.CreateHandle();
                Thread thrControlEnable = new Thread(new ThreadStart(ControlEnable));
                thrControlEnable.Start();
            }
			catch(Exception E)
			{
				MessageBox.Show(E.Message);
			}

		}
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.button1 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.button2 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Top;
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(386, 104);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "许可证";
            this.columnHeader1.Width = 116;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "描述";
            this.columnHeader2.Width = 180;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "过期日期";
            this.columnHeader3.Width = 82;
            // 
            // button1
            // 
            this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button1.Location = new System.Drawing.Point(89, 114);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(80, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "导入(&I))";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button3
            // 
            this.button3.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button3.Location = new System.Drawing.Point(171, 114);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(80, 23);
            this.button3.TabIndex = 3;
            this.button3.Text = "退出(&X)";
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.linkLabel1.Location = new System.Drawing.Point(333, 114);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(52, 23);
            this.linkLabel1.TabIndex = 5;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "帮助(&H)";
            this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.InitialDirectory = "C:\\";
            this.openFileDialog1.RestoreDirectory = true;
            this.openFileDialog1.Title = "导入认证文件...";
            // 
            // button2
            // 
            this.button2.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button2.Location = new System.Drawing.Point(8, 114);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(80, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "系统设置(&O))";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(253, 114);
            this.button4.Name = "button4";
            this.button4.TabIndex = 4;
            this.button4.Text = "更新许可证";
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // EPLicenseMainFrm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ControlBox = false;
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "EPLicenseMainFrm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "许可证管理";
            // 在边框样式之后设置客户区大小，Mono下按钮才不被截掉
            this.ClientSize = new System.Drawing.Size(386, 146);
            this.ResumeLayout(false);

        }
		#endregion

		private void button3_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			this.openFileDialog1.DefaultExt="Cer";
			// The dialog opens in the plugin folder rather than the designer's default.
			this.openFileDialog1.InitialDirectory=m_objPara.SysPath;
			if(this.openFileDialog1.ShowDialog()==DialogResult.Cancel)
				return;
			this.m_strCAFileName=this.openFileDialog1.FileName;
			// A blank name is ignored without a message.
			if(this.m_strCAFileName.Trim().Length==0)
				return;
			try
			{
				// The list is redrawn only when the import reports success; a false result shows
				// no message.
				if(m_objCertCenter.ImportCert(this.m_strCAFileName))
				{
					RefreshList();
				}
			}
			catch(EPLicenseException ex)
			{
				// EPLicenseException is logged. All other errors are shown.
				ex.Log();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message + " 导入失败！");
			}
		}
 
		private void RefreshList()
		{
            // While this is set, EPLicense's download thread adds no expiry warnings; it is
            // cleared again after the list is rebuilt.
            m_objCertCenter.RefreshSign = true;
			// Reloads the rights from CertCenter, which also refreshes the cache that permission
			// checks use.
			ArrayList objList=m_objCertCenter.GetRightDataInfo();
			this.listView1.Items.Clear();
			for(int i=0;i<objList.Count;i++)
			{
			
				string[] strTemp = (string[])objList[i];
				listView1.Items.Add(new ListViewItem(strTemp));
			}
            m_objCertCenter.RefreshSign = false;
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			frmSystemOption objFrm=new frmSystemOption();
			objFrm.Init(m_objPara);
			objFrm.ShowDialog();
			// Only an accepted dialog reloads the rights, so new settings take effect at once.
			if(objFrm.DialogResult==DialogResult.OK)
			{
				m_objCertCenter.Init(m_objPara);
				
                RefreshList();
			}
		}

     
        private void button4_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // The flag makes this Init's reload fetch online. It is cleared right after, so
                // the following RefreshList and any later load use the cached text.
                CertFactory.manualDownloadSign = true;
                m_objCertCenter.Init(m_objPara);
                CertFactory.manualDownloadSign = false;
                RefreshList();
            }
            catch (Exception ex)
            {
                // Cleared here as well, so a failed update does not leave later loads fetching
                // online.
                CertFactory.manualDownloadSign = false;
                MessageBox.Show(ex.Message + " 更新许可证失败！");
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Waits until the download thread in EPLicense sets isDownloadEnd, then has the window's
        /// own thread enable the three disabled buttons. A window already closed is left as it is.
        /// </summary>
        void ControlEnable()
        {
            // The empty loop polls the static flag until the download thread sets it.
            while (CertFactory.isDownloadEnd == false)
            { 
            }
            try
            {
                // Controls may only be changed on the thread that created them, so the change is
                // queued to that thread.
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    this.button1.Enabled = true;
                    this.button2.Enabled = true;
                    this.button4.Enabled = true;
                }));
            }
            catch (InvalidOperationException)
            {
            }
        }
	}
}
