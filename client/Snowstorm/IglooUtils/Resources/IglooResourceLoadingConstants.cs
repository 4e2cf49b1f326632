/*
 * Class names the resource wrapper resolves through the type registry at startup.
 */
namespace Snowstorm.IglooUtils.Resources
{
	public sealed class IglooResourceLoadingConstants
	{
		public const string RdataCname = "BelmeZa.RData";
		public const string DataCname = "BelmeZa.Data";
	}
}
