namespace PatentDocChecker
{
    partial class PatentRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public PatentRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.tabPatent = this.Factory.CreateRibbonTab();
            this.groupCheck = this.Factory.CreateRibbonGroup();
            this.btnCheck = this.Factory.CreateRibbonButton();
            this.btnRules = this.Factory.CreateRibbonButton();
            this.btnSensitiveWords = this.Factory.CreateRibbonButton();
            this.btnSensitiveView = this.Factory.CreateRibbonButton();
            this.groupWrite = this.Factory.CreateRibbonGroup();
            this.btnPunctuation = this.Factory.CreateRibbonButton();
            this.btnFigureMark = this.Factory.CreateRibbonButton();
            this.btnRewriteInvention = this.Factory.CreateRibbonButton();
            this.btnRewriteEmbodiment = this.Factory.CreateRibbonButton();
            this.groupAi = this.Factory.CreateRibbonGroup();
            this.btnAiConfig = this.Factory.CreateRibbonButton();
            this.btnAiSkill = this.Factory.CreateRibbonButton();
            this.btnOfficeAction = this.Factory.CreateRibbonButton();
            // 
            // tabPatent
            // 
            this.tabPatent.Groups.Add(this.groupCheck);
            this.tabPatent.Groups.Add(this.groupWrite);
            this.tabPatent.Groups.Add(this.groupAi);
            this.tabPatent.Label = "专利工具";
            this.tabPatent.Name = "tabPatent";
            // 
            // groupCheck
            // 
            this.groupCheck.Items.Add(this.btnCheck);
            this.groupCheck.Items.Add(this.btnRules);
            this.groupCheck.Items.Add(this.btnSensitiveWords);
            this.groupCheck.Items.Add(this.btnSensitiveView);
            this.groupCheck.Label = "检查";
            this.groupCheck.Name = "groupCheck";
            // 
            // btnCheck
            // 
            this.btnCheck.Label = "检查文档";
            this.btnCheck.Name = "btnCheck";
            this.btnCheck.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnCheck_Click);
            // 
            // btnRules
            // 
            this.btnRules.Label = "规则设置";
            this.btnRules.Name = "btnRules";
            this.btnRules.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRules_Click);
            // 
            // btnSensitiveWords
            // 
            this.btnSensitiveWords.Label = "敏感词配置";
            this.btnSensitiveWords.Name = "btnSensitiveWords";
            this.btnSensitiveWords.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSensitiveWords_Click);
            // 
            // btnSensitiveView
            // 
            this.btnSensitiveView.Label = "查看敏感词";
            this.btnSensitiveView.Name = "btnSensitiveView";
            this.btnSensitiveView.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSensitiveView_Click);
            // 
            // groupWrite
            // 
            this.groupWrite.Items.Add(this.btnPunctuation);
            this.groupWrite.Items.Add(this.btnFigureMark);
            this.groupWrite.Items.Add(this.btnRewriteInvention);
            this.groupWrite.Items.Add(this.btnRewriteEmbodiment);
            this.groupWrite.Label = "撰写";
            this.groupWrite.Name = "groupWrite";
            // 
            // btnPunctuation
            // 
            this.btnPunctuation.Label = "标点转全角";
            this.btnPunctuation.Name = "btnPunctuation";
            this.btnPunctuation.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnPunctuation_Click);
            // 
            // btnFigureMark
            // 
            this.btnFigureMark.Label = "附图标记";
            this.btnFigureMark.Name = "btnFigureMark";
            this.btnFigureMark.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnFigureMark_Click);
            // 
            // btnRewriteInvention
            // 
            this.btnRewriteInvention.Label = "权项改写到发明内容";
            this.btnRewriteInvention.Name = "btnRewriteInvention";
            this.btnRewriteInvention.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRewriteInvention_Click);
            // 
            // btnRewriteEmbodiment
            // 
            this.btnRewriteEmbodiment.Label = "权项改写到具体实施方式";
            this.btnRewriteEmbodiment.Name = "btnRewriteEmbodiment";
            this.btnRewriteEmbodiment.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRewriteEmbodiment_Click);
            // 
            // groupAi
            // 
            this.groupAi.Items.Add(this.btnAiConfig);
            this.groupAi.Items.Add(this.btnAiSkill);
            this.groupAi.Items.Add(this.btnOfficeAction);
            this.groupAi.Label = "AI";
            this.groupAi.Name = "groupAi";
            // 
            // btnAiConfig
            // 
            this.btnAiConfig.Label = "AI 配置";
            this.btnAiConfig.Name = "btnAiConfig";
            this.btnAiConfig.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAiConfig_Click);
            // 
            // btnAiSkill
            // 
            this.btnAiSkill.Label = "AI 技能";
            this.btnAiSkill.Name = "btnAiSkill";
            this.btnAiSkill.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAiSkill_Click);
            // 
            // btnOfficeAction
            // 
            this.btnOfficeAction.Label = "AI 答复";
            this.btnOfficeAction.Name = "btnOfficeAction";
            this.btnOfficeAction.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnOfficeAction_Click);
            // 
            // PatentRibbon
            // 
            this.Name = "PatentRibbon";
            this.RibbonType = "Microsoft.Word.Document";
            this.Tabs.Add(this.tabPatent);
        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabPatent;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupCheck;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnCheck;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRules;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSensitiveWords;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSensitiveView;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupWrite;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnPunctuation;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFigureMark;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRewriteInvention;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRewriteEmbodiment;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupAi;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAiConfig;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAiSkill;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnOfficeAction;
    }
}
