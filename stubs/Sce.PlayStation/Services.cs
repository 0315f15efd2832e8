// Stands in for the PlayStation Mobile SDK's store (Sce.PlayStation.Core.Services). It answers
// unpaid: product and ticket info come back complete with one product whose ticket is not valid,
// and a purchase finishes Canceled. Only a test's own call may change PurchaseResult.
using Sce.PlayStation.Core.Environment;

namespace Sce.PlayStation.Core.Services
{
	public class ProductInfo
	{
		public string Label;
		public bool IsTicketValid;
	}

	public class InAppPurchaseDialog
	{
		public static CommonDialogResult PurchaseResult = CommonDialogResult.Canceled;

		public CommonDialogResult Result { get; private set; }
		public CommonDialogState State { get; private set; }
		public bool IsProductInfoComplete { get; private set; }
		public bool IsTicketInfoComplete { get; private set; }
		public ProductInfo[] ProductList { get; private set; }

		public void GetProductInfo(string[] labels)
		{
			ProductList = new ProductInfo[] { new ProductInfo { Label = "FullGame", IsTicketValid = false } };
			Result = CommonDialogResult.OK;
			IsProductInfoComplete = true;
		}

		public void GetTicketInfo()
		{
			Result = CommonDialogResult.OK;
			IsTicketInfoComplete = true;
		}

		public void Purchase(string label)
		{
			Result = PurchaseResult;
			State = CommonDialogState.Finished;
		}
	}
}
