using System;
using System.Collections.Generic;

namespace TalriVia
{
	/// <summary>
	/// The free ports of one back end, by what they can do.
	/// </summary>
	class DOTFAX_COMMUNICATOR_LINKED_LISTS
	{
		public LinkedList<DOTFAX_COMMUNICATOR_PORT> send_only_capable_free_list;
		public LinkedList<DOTFAX_COMMUNICATOR_PORT> send_and_receive_capable_free_list;
		public LinkedList<DOTFAX_COMMUNICATOR_PORT> receive_only_capable_free_list;

		public DOTFAX_COMMUNICATOR_LINKED_LISTS()
		{
			send_only_capable_free_list = new LinkedList<DOTFAX_COMMUNICATOR_PORT>();
			send_and_receive_capable_free_list = new LinkedList<DOTFAX_COMMUNICATOR_PORT>();
			receive_only_capable_free_list = new LinkedList<DOTFAX_COMMUNICATOR_PORT>();
		}
	}
}
