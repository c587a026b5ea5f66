/*
 * Lists the engine objects the toolkit factory can create; ISelmevexFormatProvider.GetFormat takes
 * one of these values to look up a format.
 */
namespace Selmevex.Core.Framework.Factory
{
	/// <summary>
	/// Defines all engine objects that can be requested for creation from Toolkit.FactoryType.
	/// </summary>
	public enum EFactoryTypes
	{
		/// <summary>
		/// Members are numbered from 0 upward in declaration order, so the REMOVED_ entries hold
		/// their places and keep the later values fixed. Inserting or dropping any member shifts
		/// every value after it; JTFileFormat, for example, is 26.
		/// </summary>
		REMOVED_CadToolkit,
		REMOVED_RenderToolkit,
		REMOVED_VrmlFileFormat,
		REMOVED_X3dFileFormat,
		ColladaFileFormat,
		IgesFileFormat,
		StepFileFormat,
		CatiaV4FileFormat,
		CatiaV5FileFormat,
		UnigraphicsFileFormat,
		ProEngineerFileFormat,
		SolidWorksFileFormat,
		VdaFileFormat,
		REMOVED_AcisFileFormat,
		XtFileFormat,
		InventorFileFormat,
		CaxFileFormat,
		CpxFileFormat,
		CgxFileFormat,
		DwgFileFormat,
		REMOVED_OpenFlightFileFormat,
		REMOVED_CachePartFormat,
		REMOVED_CoreRunFormat,
		REMOVED_CoreServerFormat,
		REMOVED_CoreRecipeFormat,
		REMOVED_HsfFormat,
		JTFileFormat,
		PrcFileFormat,
		PdfFileFormat,
		REMOVED_CadDocument,
		REMOVED_CadScriptDocument,
		REMOVED_CadProjectDocument,
		REMOVED_CachePartDocument,
		REMOVED_CacheFileConnector,
		REMOVED_CoreWebServiceConnector,
		SpatialStepFormat

	} ;
}
