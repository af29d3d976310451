/*
 * Chains each visited object to its parent record so a walk can spot an object already on its
 * current path.
 */
using System.Windows.Forms;

namespace TalriVia
{
	internal class RECURSION_OBJECT
	{
		public object object_node;
		public RECURSION_OBJECT parent_recursion_object;

		public RECURSION_OBJECT(object object_node, RECURSION_OBJECT parent_recursion_object)
		{
			this.object_node = object_node;
			this.parent_recursion_object = parent_recursion_object;
		}

		public bool check_recursive_object_add(object object_to_add)
		{
			// Compares by reference, not Equals, so distinct but equal objects never count as
			// repeats.
			if (object.ReferenceEquals(object_to_add, object_node))
			{
				return true;
			}
			else
			{
				if (parent_recursion_object != null)
				{
					return parent_recursion_object.check_recursive_object_add(object_to_add);
				}

				return false;
			}
		}
	}
}
