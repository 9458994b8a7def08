/*
 * Holds one message id constant, REGISTER_AGENT, with value 1.
 */
using UnityEngine;

namespace BellaRo
{
	public class Message
	{
		public const int REGISTER_AGENT = 1;
		
	}
}
