/*
 * Declares a popup, titled by the caller, for the charging interest settings of receivables or
 * liabilities, with its additional settings shown or hidden.
 */
using Sage.PL.Common.Business.Interfaces.Settings.Enums;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Business.Interfaces.ChargingInterest
{
    public interface IChargingInterestUIService
    {
        PopupServiceResult ShowChargingInterestSettingsPopup(string title, ChargingInterestSubject interestSubject, ShowAdditionalSettings interestSettings);
    }
}
