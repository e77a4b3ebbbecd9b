#pragma warning disable CS1591

namespace Reports
{
    using System;
    using Stimulsoft.Base;
    using Stimulsoft.Base.Localization;

    using Stimulsoft.Base.Drawing;

    using Stimulsoft.Report;
    using Stimulsoft.Report.Components;
    using Stimulsoft.Report.Engine;


    /// <summary>
    /// Класс, описывающий отчет.
    /// </summary>
    public partial class SettlementForms : Stimulsoft.Report.StiReport
    {
        /// <summary>
        /// Обработка события EndRender (при окончании формирования отчета).
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие.</param>
        /// <param name="e">Аргументы события.</param>
        public void CheckEndRenderRuntimes__EndRender(object sender, System.EventArgs e)
        {
            
        }
    }
}
#pragma warning restore CS1591
