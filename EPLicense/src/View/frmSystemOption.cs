/*
 * Settings dialog for the licence server address and the expiry-warning switch. Init fills both
 * controls from an OptionManager, OK writes the edited values back through that same manager, and
 * Cancel only closes the dialog.
 */
using System;
using System.Windows.Forms;
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;
using com.obvolor.CALVORIX.EPLicense.Logical;

namespace com.obvolor.CALVORIX.EPLicense.View
{
	/// <summary>
	/// 许可证系统设置：服务器地址与到期预警
	/// </summary>
	public class frmSystemOption : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// One manager serves both directions, so Init must run before the dialog is shown, or OK
		/// writes through a manager that was never given the plug-in's parameters.
		/// </summary>
		private OptionManager m_objOption = new OptionManager();

		public frmSystemOption()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 读取服务器地址与到期预警设置
		/// </summary>
		public void Init(IInitPara Para)
		{
			m_objOption.Init(Para);
			this.textBox1.Text = m_objOption.DefaultDataIP;
			// Only the exact text "true" ticks the box, so a stored "True" or an empty value
			// leaves it clear.
			this.checkBox1.Checked = m_objOption.EarlyWarning == "true";
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "服务器地址：";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(88, 12);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(184, 21);
			this.textBox1.TabIndex = 1;
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(12, 44);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(200, 23);
			this.checkBox1.TabIndex = 2;
			this.checkBox1.Text = "许可证到期预警";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(110, 80);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 23);
			this.button1.TabIndex = 3;
			this.button1.Text = "确定(&O)";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(192, 80);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(80, 23);
			this.button2.TabIndex = 4;
			this.button2.Text = "取消(&C)";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// frmSystemOption
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(284, 114);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSystemOption";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "许可证系统设置";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
			// 保存设置，复选框存为"true"/"false"
			m_objOption.DefaultDataIP = this.textBox1.Text.Trim();
			// This is the inverse of the mapping in Init, so a saved value always reads back as
			// one of the two spellings Init expects.
			m_objOption.EarlyWarning = this.checkBox1.Checked ? "true" : "false";
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// Nothing is written to m_objOption, so the stored values stay as they were before the
			// dialog opened.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
