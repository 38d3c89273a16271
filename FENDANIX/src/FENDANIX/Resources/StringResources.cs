using System.Resources;

namespace FENDANIX.Resources
{
	/// <summary>
	/// Stands where the library's hidden string table was. The table is not part of these sources
	/// and is neither rebuilt nor decoded here, so every look-up fails: SubmitSmResp's
	/// ISerializable path, which names its key and its argument through this table, does not work.
	/// </summary>
	internal static class StringResources
	{
		internal static string GetString(int id)
		{
			throw new MissingManifestResourceException("String resource " + id + " is not part of this build.");
		}
	}
}
