/*
 * Defines the enumerations the application shares for images, dialogs, cards, operator data, order
 * and table operations, printing and display settings. Most are plain choices with explicit
 * values. KeyboardMode, OperatorAllowedDocs and OperatorRights are bit flags, meant to be combined
 * with | and tested with &.
 */
using System;

namespace Garverio.LaserSol
{
	/// <summary>
	/// The members carry explicit values that follow no declaration order, so each name is tied to
	/// its number. Reordering the members is harmless, but changing a value changes the number that
	/// code reads for that name.
	/// </summary>
	public enum AppImages
	{
		Operator = 28,
		Plate = 4,
		Variation = 6,
		Category = 2,
		TableBusy = 7,
		TableFree = 8,
		TablePrint = 15,
		SettingsCheck = 21,
		MessageBoxError = 10,
		MessageBoxInfo = 33,
		MessageBoxOk = 54,
		MessageBoxQuestion = 55,
		MessageBoxWarning = 56,
		LoadingBoxGeneric = 61,
		LoadingBoxPrint = 62,
		LoadingBoxSend = 64,
		CardNotPresent = 63,
		CardPresent = 68,
		Radio = 69
	}

	public enum BillRefLineType
	{
		New = 0,
		Main = 1,
		Custom = 2
	}

	/// <summary>
	/// Unknown is -1, so 0 remains a real card kind, Promotional. A default-initialised CardType
	/// field therefore reads as Promotional, not as Unknown.
	/// </summary>
	public enum CardType
	{
		Unknown = -1,
		Promotional = 0,
		CompanyCredit = 1,
		CompanyPrepaid = 2,
		PrivateCredit = 3,
		PrivatePrepaid = 4,
		CompanyCreditAndPrepaid = 5
	}

	public enum CheckSumType
	{
		DeviceData = 0,
		DeviceResources = 1,
		AppData = 2,
		AppResources = 3
	}

	public enum CompanyInfo
	{
		Name = 0,
		BusinessName = 1,
		Address = 2,
		PostalCode = 3,
		City = 4,
		FiscalCode = 5,
		VatNumber = 6
	}

	public enum CustomMessageBoxButtons
	{
		OkCancel = 0,
		Ok = 1
	}

	public enum CustomMessageBoxDialogResult
	{
		Cancel = 0,
		Ok = 1
	}

	public enum CustomMessageBoxType
	{
		Error = 0,
		Info = 1,
		Ok = 2,
		Question = 3,
		Warning = 4
	}

	public enum EditMode
	{
		Edit = 0,
		Readonly = 1
	}

	public enum ExportCategories
	{
		Code = 0,
		Position = 1,
		Export = 2
	}

	public enum KeyboardLayout
	{
		ABC = 0,
		QWERTY = 1
	}

	/// <summary>
	/// Each mode has its own bit, and All is 15, the OR of 1, 2, 4 and 8. A combined value such as
	/// AlphaUpper | Numeric (5) can therefore be tested bit by bit.
	/// </summary>
	[Flags]
	public enum KeyboardMode
	{
		None = 0,
		AlphaUpper = 1,
		AlphaLower = 2,
		Numeric = 4,
		SpecialChar = 8,
		All = 15
	}

	public enum LoadingBoxType
	{
		Generic = 0,
		Print = 1,
		Send = 2
	}

	public enum MenuSeqItem
	{
		StepSequence = 0,
		EditSelSequence = 1,
		EditTabSequence = 2
	}

	public enum MenuUtilsItem
	{
		BillTotal = 0,
		BillSummary = 1,
		BillDetailedSummary = 2,
		AddFaxMessage = 3,
		ShowPrice = 4,
		EditPrice = 5,
		EditDescription = 6
	}

	public enum MessageBoxResponse
	{
		Confirm = 0,
		Cancel = 1
	}

	/// <summary>
	/// The zero member, Unknown, means that no document kind is set. A combination such as RF | SC
	/// has the value 5.
	/// </summary>
	[Flags]
	public enum OperatorAllowedDocs
	{
		Unknown = 0,
		RF = 1,
		PR = 2,
		SC = 4,
		PC = 8
	}

	/// <summary>
	/// Each right has its own bit. An operator holding PrintBill and FreeTable has the value 12,
	/// and Unknown (0) grants none.
	/// </summary>
	[Flags]
	public enum OperatorRights
	{
		Unknown = 0,
		EditAmount = 1,
		EditPrices = 2,
		PrintBill = 4,
		FreeTable = 8,
		EditDescription = 16,
		LinkTables = 32
	}

	public enum OrderCell
	{
		Amount = 0,
		Description = 1,
		Sequence = 2,
		Print = 3
	}

	public enum OrderFunction
	{
		SendSequence = 0,
		IncreaseSequence = 1,
		SplitBill = 2,
		InfoOrder = 3,
		ChangePrice = 4,
		ChangeDescription = 5,
		EditPlateMenu = 6,
		AddFaxMessage = 7,
		ShowTotal = 8,
		ShowSummary = 9,
		ShowDetailedSummary = 10,
		MoveOrder = 11,
		ShowPricesSummary = 12
	}

	public enum OrderSetting
	{
		ShowPrintIcon = 0,
		ShowSentOrders = 1,
		ShowMiniNumpad = 2
	}

	public enum OrdercardDialogResult
	{
		Cancel = 0,
		Ok = 1
	}

	/// <summary>
	/// Unset (0) is the default. Plate.IsMainPlateMix treats any other mode as a mix only when the
	/// plate has more than one component.
	/// </summary>
	public enum PlateMixMode
	{
		Unset = 0,
		Proportional = 1,
		HigherPrice = 2,
		FixedPrice = 3
	}

	public enum PrintDocumentType
	{
		Ricevuta = 0,
		Preconto = 1,
		Proforma = 2,
		Scontrino = 3,
		PrecontoBT = 4,
		ProformaBT = 5,
		ScontrinoAndPrecontoBT = 6
	}

	public enum ReloadTableMapMode
	{
		FirstLoad = 0,
		RefreshOnly = 1,
		ForceReload = 2
	}

	public enum ShowOrderSplitFormMode
	{
		SplitBill = 0,
		MoveOrders = 1
	}

	public enum ShowTablesSendFormMode
	{
		SwitchBillRef = 0,
		CancelTable = 1
	}

	public enum TableCell
	{
		Icon = 0,
		Name = 1
	}

	public enum TableSelectType
	{
		MoveTableContent = 0,
		LinkTable = 1,
		MoveOrder = 2
	}

	public enum TableStatus
	{
		Empty = 0,
		Busy = 1
	}

	public enum TablesMapFunction
	{
		FreeTable = 0,
		MoveTable = 1,
		SendFax = 2,
		LinkTables = 3,
		UnlinkTables = 4
	}

	public enum Theme
	{
		Dark = 0,
		Light = 1
	}

	public enum VariationCell
	{
		Modifier = 0,
		Description = 1,
		Print = 2
	}
}
