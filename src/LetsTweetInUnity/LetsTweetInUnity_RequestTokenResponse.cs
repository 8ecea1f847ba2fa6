/*
 * Declares the callback that receives a request-token result and its success flag.
 */
using UnityEngine;

namespace LetsTweetInUnity
{
	public delegate void RequestTokenCallback (bool success, RequestTokenResponse response);
}
