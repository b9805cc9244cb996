/*
 * An exception subclass with a plain constructor and a message constructor, so backup failures can
 * be caught by type.
 */
using System;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
	public class MalformedBackupException : Exception
	{
	    public MalformedBackupException()
	    {}

	    public MalformedBackupException(string message) : base(message)
	    {}
	}
}
