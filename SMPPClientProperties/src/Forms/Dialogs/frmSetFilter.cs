/*
 * Builds the filter dialog on frmOneValueEdit. Each AddValue pairs a label shown to the user (in
 * Russian) with a key of the dictionary handed to the base constructor. The criteria come in
 * groups: a use* switch followed by the value or the from/to bounds it governs. The master switch
 * useFilter comes first. Two upper bounds are labelled as having no limit when 0.
 */
using System.Collections.Generic;

namespace SMPPClient.Forms.Dialogs
{
    /// <summary>
    /// Edits the address-book filter that itmSetFilter reads: each criterion with its switch.
    /// </summary>
    public class frmSetFilter : frmOneValueEdit
    {
        public frmSetFilter(Dictionary<string, object> objectData) : base(objectData)
        {
            Text = "Настройка фильтра";
            // The master switch. The per-criterion use* keys below are separate from it.
            AddValue("Фильтр включен", "useFilter");
            AddValue("По покупке", "useFltItem");
            AddValue("Покупка (like)", "FltItem");
            AddValue("По списку покупок", "useFltItems");
            AddValue("Список покупок (like)", "FltItems");
            AddValue("По городу", "useFltCity");
            AddValue("Город (like)", "FltCity");
            AddValue("По центру", "useFltCenter");
            AddValue("Центр (like)", "FltCenter");
            AddValue("По дате последней покупки", "useFltLastBuy");
            AddValue("Дата с", "FltLastBuyFrom");
            AddValue("Дата по", "FltLastBuyTo");
            AddValue("По сумме покупки", "useFltCost");
            AddValue("Сумма покупки от", "FltCostFrom");
            AddValue("Сумма покупки до (0 - без границы)", "FltCostTo");
            AddValue("По сумме покупок", "useFltSumma");
            AddValue("Сумма покупок от", "FltSummaFrom");
            AddValue("Сумма покупок до (0 - без границы)", "FltSummaTo");
        }
    }
}
