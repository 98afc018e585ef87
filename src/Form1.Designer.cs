using System.Drawing;
using System.Net.Http;
using System.Windows.Forms;

namespace BSControl
{
    public partial class Form1 : Form
    {
        // 바이오스타 서버 접속 확인용 (Form_Load에서 Timeout 설정)
        private HttpClient httpClient = new HttpClient();

        // 서버 접속 실패가 이 횟수에 이르면 재실행을 묻는다
        private int alarmCount = 100;

        private float 그리드뷰헤더폰트사이즈 = 10F;
        private float 그리드뷰리스트폰트사이즈 = 9F;

        public static Color colorLightYellow = Color.FromArgb(255, 255, 224);
        public static Color colorLightGreen = Color.FromArgb(204, 255, 204);

        // Mono는 Load 중에 ShowInTaskbar가 바뀌면 핸들을 다시 만들면서 Load를 한 번 더 부른다 (키오스크 모드).
        // Windows처럼 Load는 한 번만 처리한다.
        private bool loaded;

        protected override void OnLoad(System.EventArgs e)
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            base.OnLoad(e);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.유저리스트 = new DataGridView();
            this.아이디 = new DataGridViewTextBoxColumn();
            this.이름 = new DataGridViewTextBoxColumn();
            this.휴대폰번호 = new DataGridViewTextBoxColumn();
            this.디바이스리스트 = new DataGridView();
            this.장치아이디 = new DataGridViewTextBoxColumn();
            this.장치명 = new DataGridViewTextBoxColumn();
            this.이벤트리스트 = new DataGridView();
            this.이벤트 = new DataGridViewTextBoxColumn();
            this.button1 = new Button();
            this.button2 = new Button();
            this.button3 = new Button();
            this.button5 = new Button();
            this.button7 = new Button();
            this.Tray_Icon = new NotifyIcon(this.components);
            // Mono는 컨테이너에 넣지 않는다: Dispose에서 빠지면 종료 때 종료자가 죽는다
            this.components.Add(this.Tray_Icon);
            this.Context_TrayIcon = new ContextMenuStrip(this.components);
            this.showToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.groupBox1 = new GroupBox();
            this.label1 = new Label();
            this.이름박스 = new TextBox();
            this.label2 = new Label();
            this.휴대폰번호박스 = new TextBox();
            this.label4 = new Label();
            this.만료일피커 = new DateTimePicker();
            this.만료시피커 = new DateTimePicker();
            this.comboBox1 = new ComboBox();
            this.button4 = new Button();
            this.groupBox2 = new GroupBox();
            this.label5 = new Label();
            this.선택된회원이름박스 = new TextBox();
            this.선택된회원박스 = new TextBox();
            this.label3 = new Label();
            this.수정만료일피커 = new DateTimePicker();
            this.수정만료시피커 = new DateTimePicker();
            this.button6 = new Button();
            this.label6 = new Label();
            this.검색박스 = new TextBox();
            this.검색버튼 = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.유저리스트)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.디바이스리스트)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.이벤트리스트)).BeginInit();
            this.Context_TrayIcon.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // 유저리스트
            // 
            this.유저리스트.AllowUserToAddRows = false;
            this.유저리스트.AllowUserToDeleteRows = false;
            this.유저리스트.Columns.AddRange(new DataGridViewColumn[] { this.아이디, this.이름, this.휴대폰번호 });
            this.유저리스트.Location = new Point(290, 45);
            this.유저리스트.MultiSelect = false;
            this.유저리스트.Name = "유저리스트";
            this.유저리스트.ReadOnly = true;
            this.유저리스트.RowHeadersVisible = false;
            this.유저리스트.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.유저리스트.Size = new Size(400, 330);
            this.유저리스트.TabIndex = 10;
            this.유저리스트.CellDoubleClick += new DataGridViewCellEventHandler(this.유저리스트_CellDoubleClick);
            this.아이디.HeaderText = "아이디";
            this.아이디.Name = "아이디";
            this.이름.HeaderText = "이름";
            this.이름.Name = "이름";
            this.휴대폰번호.HeaderText = "휴대폰번호";
            this.휴대폰번호.Name = "휴대폰번호";
            // 
            // 디바이스리스트
            // 
            this.디바이스리스트.AllowUserToAddRows = false;
            this.디바이스리스트.AllowUserToDeleteRows = false;
            this.디바이스리스트.Columns.AddRange(new DataGridViewColumn[] { this.장치아이디, this.장치명 });
            this.디바이스리스트.Location = new Point(700, 45);
            this.디바이스리스트.MultiSelect = false;
            this.디바이스리스트.Name = "디바이스리스트";
            this.디바이스리스트.ReadOnly = true;
            this.디바이스리스트.RowHeadersVisible = false;
            this.디바이스리스트.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.디바이스리스트.Size = new Size(280, 330);
            this.디바이스리스트.TabIndex = 11;
            this.장치아이디.HeaderText = "장치아이디";
            this.장치아이디.Name = "장치아이디";
            this.장치명.HeaderText = "장치명";
            this.장치명.Name = "장치명";
            // 
            // 이벤트리스트
            // 
            this.이벤트리스트.AllowUserToAddRows = false;
            this.이벤트리스트.AllowUserToDeleteRows = false;
            this.이벤트리스트.Columns.AddRange(new DataGridViewColumn[] { this.이벤트 });
            this.이벤트리스트.Location = new Point(290, 385);
            this.이벤트리스트.Name = "이벤트리스트";
            this.이벤트리스트.ReadOnly = true;
            this.이벤트리스트.RowHeadersVisible = false;
            this.이벤트리스트.Size = new Size(690, 205);
            this.이벤트리스트.TabIndex = 12;
            this.이벤트.HeaderText = "이벤트";
            this.이벤트.Name = "이벤트";
            // 
            // button1, button2, button3: 사용자 목록, 디바이스 목록, 연결
            // 
            this.button1.Enabled = false;
            this.button1.Location = new Point(290, 10);
            this.button1.Name = "button1";
            this.button1.Size = new Size(110, 28);
            this.button1.TabIndex = 7;
            this.button1.Text = "사용자 목록";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button2.Enabled = false;
            this.button2.Location = new Point(700, 10);
            this.button2.Name = "button2";
            this.button2.Size = new Size(110, 28);
            this.button2.TabIndex = 8;
            this.button2.Text = "디바이스 목록";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.button3.Location = new Point(870, 10);
            this.button3.Name = "button3";
            this.button3.Size = new Size(110, 28);
            this.button3.TabIndex = 9;
            this.button3.Text = "연결";
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // groupBox1: 회원 등록
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.이름박스);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.휴대폰번호박스);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.만료일피커);
            this.groupBox1.Controls.Add(this.만료시피커);
            this.groupBox1.Controls.Add(this.comboBox1);
            this.groupBox1.Controls.Add(this.button4);
            this.groupBox1.Location = new Point(10, 10);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(275, 200);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "회원 등록";
            this.label1.AutoSize = true;
            this.label1.Location = new Point(10, 28);
            this.label1.Name = "label1";
            this.label1.Text = "이름";
            this.이름박스.Location = new Point(90, 24);
            this.이름박스.Name = "이름박스";
            this.이름박스.Size = new Size(165, 21);
            this.이름박스.TabIndex = 0;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(10, 58);
            this.label2.Name = "label2";
            this.label2.Text = "휴대폰번호";
            this.휴대폰번호박스.Location = new Point(90, 54);
            this.휴대폰번호박스.MaxLength = 13;
            this.휴대폰번호박스.Name = "휴대폰번호박스";
            this.휴대폰번호박스.Size = new Size(165, 21);
            this.휴대폰번호박스.TabIndex = 1;
            this.휴대폰번호박스.KeyPress += new KeyPressEventHandler(this.휴대폰번호박스_KeyPress);
            this.휴대폰번호박스.KeyUp += new KeyEventHandler(this.휴대폰번호박스_KeyUp);
            this.label4.AutoSize = true;
            this.label4.Location = new Point(10, 88);
            this.label4.Name = "label4";
            this.label4.Text = "만료일시";
            this.만료일피커.CustomFormat = "yyyy-MM-dd";
            this.만료일피커.Format = DateTimePickerFormat.Custom;
            this.만료일피커.Location = new Point(90, 84);
            this.만료일피커.Name = "만료일피커";
            this.만료일피커.Size = new Size(95, 21);
            this.만료일피커.TabIndex = 2;
            this.만료시피커.CustomFormat = "HH:mm:ss";
            this.만료시피커.Format = DateTimePickerFormat.Custom;
            this.만료시피커.Location = new Point(188, 84);
            this.만료시피커.Name = "만료시피커";
            this.만료시피커.ShowUpDown = true;
            this.만료시피커.Size = new Size(77, 21);
            this.만료시피커.TabIndex = 3;
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.Items.AddRange(new object[] { "지문", "얼굴" });
            this.comboBox1.Location = new Point(90, 114);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(165, 20);
            this.comboBox1.TabIndex = 4;
            this.button4.Enabled = false;
            this.button4.Location = new Point(90, 150);
            this.button4.Name = "button4";
            this.button4.Size = new Size(165, 30);
            this.button4.TabIndex = 5;
            this.button4.Text = "회원 등록";
            this.button4.Click += new System.EventHandler(this.button4_Click_1);
            // 
            // groupBox2: 선택된 회원
            // 
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.선택된회원이름박스);
            this.groupBox2.Controls.Add(this.선택된회원박스);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.수정만료일피커);
            this.groupBox2.Controls.Add(this.수정만료시피커);
            this.groupBox2.Controls.Add(this.button6);
            this.groupBox2.Controls.Add(this.button7);
            this.groupBox2.Controls.Add(this.button5);
            this.groupBox2.Location = new Point(10, 220);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(275, 230);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "선택된 회원";
            this.label5.AutoSize = true;
            this.label5.Location = new Point(10, 28);
            this.label5.Name = "label5";
            this.label5.Text = "회원";
            this.선택된회원이름박스.Location = new Point(90, 24);
            this.선택된회원이름박스.Name = "선택된회원이름박스";
            this.선택된회원이름박스.ReadOnly = true;
            this.선택된회원이름박스.Size = new Size(165, 21);
            this.선택된회원박스.Location = new Point(90, 54);
            this.선택된회원박스.Name = "선택된회원박스";
            this.선택된회원박스.ReadOnly = true;
            this.선택된회원박스.Size = new Size(165, 21);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(10, 88);
            this.label3.Name = "label3";
            this.label3.Text = "수정만료일시";
            this.수정만료일피커.CustomFormat = "yyyy-MM-dd";
            this.수정만료일피커.Format = DateTimePickerFormat.Custom;
            this.수정만료일피커.Location = new Point(90, 84);
            this.수정만료일피커.Name = "수정만료일피커";
            this.수정만료일피커.Size = new Size(95, 21);
            this.수정만료시피커.CustomFormat = "HH:mm:ss";
            this.수정만료시피커.Format = DateTimePickerFormat.Custom;
            this.수정만료시피커.Location = new Point(188, 84);
            this.수정만료시피커.Name = "수정만료시피커";
            this.수정만료시피커.ShowUpDown = true;
            this.수정만료시피커.Size = new Size(77, 21);
            this.button6.Enabled = false;
            this.button6.Location = new Point(90, 114);
            this.button6.Name = "button6";
            this.button6.Size = new Size(165, 30);
            this.button6.Text = "기한연장";
            this.button6.Click += new System.EventHandler(this.button6_Click_1);
            this.button7.Enabled = false;
            this.button7.Location = new Point(90, 150);
            this.button7.Name = "button7";
            this.button7.Size = new Size(165, 30);
            this.button7.Text = "바이오인증 변경";
            this.button7.Click += new System.EventHandler(this.button7_Click);
            this.button5.Enabled = false;
            this.button5.Location = new Point(90, 186);
            this.button5.Name = "button5";
            this.button5.Size = new Size(165, 30);
            this.button5.Text = "삭제";
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // 검색
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(20, 470);
            this.label6.Name = "label6";
            this.label6.Text = "검색";
            this.검색박스.Location = new Point(60, 466);
            this.검색박스.Name = "검색박스";
            this.검색박스.Size = new Size(140, 21);
            this.검색박스.TabIndex = 2;
            this.검색버튼.Location = new Point(205, 464);
            this.검색버튼.Name = "검색버튼";
            this.검색버튼.Size = new Size(75, 25);
            this.검색버튼.TabIndex = 3;
            this.검색버튼.Text = "검색";
            this.검색버튼.Click += new System.EventHandler(this.검색버튼_Click);
            // 
            // Tray_Icon, Context_TrayIcon (아이콘 그림은 없어 빈 아이콘을 쓴다)
            // 
            this.Context_TrayIcon.Items.AddRange(new ToolStripItem[] { this.showToolStripMenuItem, this.exitToolStripMenuItem });
            this.Context_TrayIcon.Name = "Context_TrayIcon";
            this.showToolStripMenuItem.Name = "showToolStripMenuItem";
            this.showToolStripMenuItem.Text = "보이기";
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "종료";
            this.Tray_Icon.ContextMenuStrip = this.Context_TrayIcon;
            this.Tray_Icon.Icon = Icon.FromHandle(new Bitmap(16, 16).GetHicon());
            this.Tray_Icon.Text = "바이오인증 에이전트";
            this.Tray_Icon.Visible = true;
            // 
            // Form1
            // 
            this.ClientSize = new Size(990, 600);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.검색박스);
            this.Controls.Add(this.검색버튼);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.유저리스트);
            this.Controls.Add(this.디바이스리스트);
            this.Controls.Add(this.이벤트리스트);
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.Form_Closing);
            this.Load += new System.EventHandler(this.Form_Load);
            this.Resize += new System.EventHandler(this.Form_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.유저리스트)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.디바이스리스트)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.이벤트리스트)).EndInit();
            this.Context_TrayIcon.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
