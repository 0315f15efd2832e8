/*
 * Declares an empty Hand class with only a default constructor.
 */
namespace Evaluator{
	public class Hand{
		public Hand ()
		{
		}
	}
}
