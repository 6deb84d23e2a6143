/*
 * Opens the ChargingInterest settings popup as a 600 by 500 window with OK and Cancel buttons. It
 * passes the interest subject, the additional-settings option and the application's module code as
 * initial values under fixed keys, and returns the popup's result so the caller can read the
 * chosen button and data.
 */
using System.Collections.Generic;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Business.Interfaces.ChargingInterest;
using Sage.PL.Common.Business.Interfaces.Settings.Enums;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Business.ApplicationLayer.ChargingInterest.Services
{
	public class ChargingInterestUIService : IChargingInterestUIService
	{
		private readonly IPopupUIService popupUIService;
	    private readonly IApplicationInfo applicationInfo;

		public ChargingInterestUIService(IPopupUIService popupUIService, IApplicationInfo applicationInfo, IServiceFactory serviceFactory)
        {
	        this.popupUIService = popupUIService;
	        this.applicationInfo = applicationInfo;
		}

	    public PopupServiceResult ShowChargingInterestSettingsPopup(string title, ChargingInterestSubject interestSubject, ShowAdditionalSettings interestSettings)
	    {
		    var initialData = new Dictionary<string, object>
		    {
			    {"ChargingInterestSubject", interestSubject},
			    {"ShowAdditionalSettings",interestSettings},
			    {"ModuleCode", applicationInfo.ModuleCode}
			};
		    // ObjectId is fixed at 1 for every call, whatever subject is passed.
		    var popupServiceArgs = new PopupServiceArgs
		    {
			    ValuesDict = initialData,
				ObjectId = 1,
				PossibleButtons = PossibleResults.OkCancel,
		    };
	        var popupServicePresentationArgs = new PopupServicePresentationArgs
	        {
	            Title = title,
	            Width = 600,
	            Height = 500
	        };

	        return popupUIService.Show("ChargingInterest", popupServicePresentationArgs, popupServiceArgs);
		}
	}
}
