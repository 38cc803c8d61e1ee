/*
 * Declares an empty public class with no members and no state.
 */
namespace DeflateLib
{
	public class DeflatePlaceholder
	{
	}
}
