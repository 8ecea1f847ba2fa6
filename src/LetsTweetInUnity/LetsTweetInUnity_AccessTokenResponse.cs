/*
 * Declares the callback that receives an access-token result and its success flag.
 */
using UnityEngine;

namespace LetsTweetInUnity
{
	public delegate void AccessTokenCallback (bool success, AccessTokenResponse response);
}
