/*
 * Holds a pair of doubles, x and y, both starting at zero.
 */
namespace cellCounter
{
	public class _complex
	{
		public _complex()
		{

		}

		public double x = 0.0;
		public double y = 0.0;
	}
}
