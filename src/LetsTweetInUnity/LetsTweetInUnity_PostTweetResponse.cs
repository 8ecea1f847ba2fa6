/*
 * Declares the callback for a tweet post, passing success and the raw response string.
 */
namespace LetsTweetInUnity
{
	public delegate void PostTweetCallback (bool success, string response);
}
