// Stand-in for the hidden string store of the published build: the texts stay hidden, and each call
// returns only a marker naming its number.
internal static class t
{
	internal static string he(int number)
	{
		return "[t.he " + number + "]";
	}
}
