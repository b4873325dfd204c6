/*
 * Asset bundle categories numbered 1 to 18, covering tiles, nature objects, castle content, map
 * data, messages, localization and Other. The default value 0 matches no member.
 */
using JetBrains.Annotations;

namespace NorsaVio.ResourceLoading.AssetsBundle.Loader
{
	[UsedImplicitly]
	public enum BundleType
	{
		Tiles             = 1,
		Stones            = 2,
		Trees             = 3,
		Bushes            = 4,
		Grass             = 5,
		Chests            = 6,
        Herbs             = 7,
		Mushrooms         = 8,
		MapNavigation     = 9,
		MapsTilesData     = 10,
		Castle            = 11,
		CastleEffects     = 12,
		CastleNature      = 13,
		CastleProducts    = 14,
		CastleBuildings   = 15,
		MessagesData      = 16,
		LocalizationData  = 17,			
		Other             = 18,
	}
}
