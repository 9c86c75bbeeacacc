/*
 * Result of ObjectMap.ObjectMapCompare; ShiftX OR ShiftY equals ShiftXY.
 */
namespace Calmeno.Markup
{
	public enum ObjectMapCompareStatus
	{
		Different = -1,
		Equal = 0,
		ShiftX = 1,
		ShiftY = 2,
		ShiftXY = 3,
	}
}
