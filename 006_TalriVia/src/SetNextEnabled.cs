/*
 * Delegate type for callbacks that take one boolean state and return nothing.
 */
namespace TalriVia
{
   public delegate void SetNextEnabled(
		bool state
		);
}
