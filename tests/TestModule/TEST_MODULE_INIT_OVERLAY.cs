// A minimal loader module: says it loaded or unloaded; the argument FAIL makes its load fail.
using System;

namespace TalriVia.Tests
{
	public class TEST_MODULE_INIT_OVERLAY : LOADER_INTERFACE
	{
		public FB_ERROR init_overlay(object lm, string cmd_line)
		{
			if (cmd_line.IndexOf("/U", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				loader_output(lm, 0, "test module unloaded", 0);
				return new FB_ERROR(GENERIC_MSG_CLASS.PLUGIN_TERMINATION_SUCCESSFUL);
			}
			if (cmd_line.Contains("FAIL"))
				return new FB_ERROR(GENERIC_MSG_CLASS.UNKNOWN);
			loader_output(lm, 0, "test module loaded", 0);
			return new FB_ERROR(GENERIC_MSG_CLASS.PLUGIN_INIT_SUCCESSFUL);
		}
	}
}
