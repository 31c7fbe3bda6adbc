/*
 * Dialog that shows the stored username and password, sends them as JSON to
 * config.env.rzPTContext, and writes the outcome into Global.Instance.vstoConfig: on success the
 * returned data plus both credentials, on failure nothing.
 */
using System;
using System.Windows.Forms;
using norsatra.testmaker.question.import.config;
using norsatra.testmaker.question.import.utils;

namespace norsatra.testmaker.question.import.auth
{
    /// <summary>
    /// 账号设置：登录成功后会话存入配置的 cookies，之后的每个请求都带上它
    /// </summary>
    public partial class Settings : Form
    {
        public Settings()
        {
            InitializeComponent();
        }

        private void Settings_Load(object sender, EventArgs e)
        {
            VSTOConfig config = Global.Instance.vstoConfig;
            textBoxUserName.Text = config.username;
            textBoxPassword.Text = config.password;
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            labelMessage.Text = login(textBoxUserName.Text, textBoxPassword.Text);
        }

        /// <summary>
        /// 登录，返回要显示的信息：成功，或服务器给出的原因
        /// </summary>
        public string login(string username, string password)
        {
            // Only an empty username is caught here; an empty password is still sent to the
            // server.
            if (string.IsNullOrEmpty(username))
            {
                return "请输入用户名";
            }
            VSTOConfig config = Global.Instance.vstoConfig;
            string json = UploadFile.Instance.post(config.env.rzPTContext, JsonHelper.SerializeObject(new { username, password }));
            CallerResult result = JsonHelper.DeserializeJsonToObject<CallerResult>(json);
            // On failure the server's data is shown as the message and the config is left as it
            // was, so earlier cookies stay.
            if (!result.success)
            {
                return result.data;
            }
            config.cookies = result.data;
            config.username = username;
            config.password = password;
            return "登录成功";
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.labelUserName = new Label();
            this.textBoxUserName = new TextBox();
            this.labelPassword = new Label();
            this.textBoxPassword = new TextBox();
            this.buttonLogin = new Button();
            this.labelMessage = new Label();
            this.SuspendLayout();
            this.labelUserName.Location = new System.Drawing.Point(20, 23);
            this.labelUserName.Size = new System.Drawing.Size(60, 20);
            this.labelUserName.Text = "用户名";
            this.textBoxUserName.Location = new System.Drawing.Point(90, 20);
            this.textBoxUserName.Size = new System.Drawing.Size(200, 21);
            this.labelPassword.Location = new System.Drawing.Point(20, 58);
            this.labelPassword.Size = new System.Drawing.Size(60, 20);
            this.labelPassword.Text = "密码";
            this.textBoxPassword.Location = new System.Drawing.Point(90, 55);
            this.textBoxPassword.Size = new System.Drawing.Size(200, 21);
            this.textBoxPassword.PasswordChar = '*';
            this.buttonLogin.Location = new System.Drawing.Point(90, 90);
            this.buttonLogin.Size = new System.Drawing.Size(75, 25);
            this.buttonLogin.Text = "登录";
            this.buttonLogin.Click += new EventHandler(this.buttonLogin_Click);
            this.labelMessage.Location = new System.Drawing.Point(20, 125);
            this.labelMessage.Size = new System.Drawing.Size(270, 40);
            this.ClientSize = new System.Drawing.Size(310, 175);
            this.Controls.AddRange(new Control[] { this.labelUserName, this.textBoxUserName, this.labelPassword, this.textBoxPassword, this.buttonLogin, this.labelMessage });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "设置";
            this.Load += new EventHandler(this.Settings_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private Label labelUserName;
        private TextBox textBoxUserName;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Button buttonLogin;
        private Label labelMessage;
    }
}
