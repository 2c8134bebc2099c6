/*
 * Hooks the add-in into Word: it supplies the ribbon object and wires empty startup and shutdown
 * handlers.
 */
using System;

namespace PatentDocChecker
{
    public partial class ThisAddIn
    {
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
        }

        protected override Microsoft.Office.Tools.Ribbon.IRibbonExtension[] CreateRibbonObjects()
        {
            // Each call creates a new PatentRibbon, whose constructor builds the tab, groups and
            // buttons and attaches their click handlers.
            return new Microsoft.Office.Tools.Ribbon.IRibbonExtension[] { new PatentRibbon() };
        }

        #region VSTO 生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
