/*
 * A null ErrorText, as in the default value, means valid, and any other text marks an error.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
	public struct DynamicValidationResult
	{
		public DynamicValidationResult(string errorText)
		{
			ErrorText = errorText;
		}

		public string ErrorText { get; set; }

		public bool HasError
		{
			get { return ErrorText != null; }
		}
	}
}
