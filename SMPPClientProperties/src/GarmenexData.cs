/*
 * Holds one shared, mutable PropertiesEngine reference that any code in the assembly can reach.
 */
namespace SMPPClient.Properties
{
	internal static class GarmenexData
	{
		public static PropertiesEngine engine;
	}
}
