/*
 * Three friend requests: Invite posts a friend_id and turns the server status into a message, List
 * fetches the friend list, and Permit posts an accept or deny answer and keeps the returned status
 * code. Invite and Permit turn fatalApi off. As a result, in CallApi.Send the fatal, retry-over,
 * new-version and fraud statuses reach their Parse instead of the error dialogs, while maintenance
 * and update statuses are still handled by Send.
 */
using System.Collections.Generic;

namespace Api
{
	namespace Friend
	{
		/// <summary>
		/// フレンド申請
		/// </summary>
		public class Invite : ApiBase
		{
			/// <summary>
			/// OK and Done are aliases of Success, all 0. The codes from 10 to 13 are refusals that
			/// still count as a processed reply.
			/// </summary>
			public enum Result
			{
				Success = 0,
				NotFound = 10,
				LimitOver = 11,
				MyLimitOver = 12,
				AlreadyFriend = 13,
				OK = Success,
				Done = Success,
			}

			/// <summary>
			/// Returns null for any code outside this switch; isError and ToString use that null as
			/// the sign of an unknown result.
			/// </summary>
			public static string Result2Japanease(string name, Result r)
			{
				switch(r)
				{
				case Result.Success:       return name + "に\nフレンド申請を行いました！";
				case Result.NotFound:      return name + "は\n見つかりませんでした";
				case Result.LimitOver:     return name + "の\nフレンド上限をオーバーするため、\n申請できません。";
				case Result.MyLimitOver:   return "自身のフレンド上限をオーバーするため、申請できません。";
				case Result.AlreadyFriend: return name + "は\n既にフレンドでした。";
				default:
					break;
				}
				return null;
			}

			int status_ = 0;

			public Invite(string id)
			{
				SetInviteFriend(id);
			}

			override public string endPoint{ get { return "/friend/invite"; } }
			override public Method method  { get { return Method.Post;      } }
			public int status { get { return status_; } }
			public Result result { get { return (Result)status; } }

			/// <summary>
			/// Checks by message rather than by code, so NotFound, LimitOver, MyLimitOver and
			/// AlreadyFriend are not errors, but a status such as 5 is.
			/// </summary>
			public bool isError { get { return Result2Japanease(string.Empty, result) == null; } }

			public override string ToString()
			{
				var a = Result2Japanease(string.Empty, result);
				return a == null ? "Invite Unknown Error" : a;
			}

			public void SetInviteFriend(string id)
			{
				JSONObject post = JSONObject.Create(JSONObject.Type.OBJECT);
				post.SetField("friend_id", id);
				SetPostData(post);
			}

			/// <summary>
			/// A reply without a status field counts as Success. Parse returns false for unknown
			/// codes, which sends CallApi.Send into its error dialogs, while codes 10 to 13 succeed
			/// and are read through result.
			/// </summary>
			public override bool Parse(JSONObject json)
			{
				status_ = 0;
				if (json.IsObject && json.HasField("status")) { if (!json.GetField(ref status_, "status")) { return false; } }
				return ! isError;
			}

			public override void Write(JsonTool.Writer writer)
			{
				writer.BeginObject();
				writer.Write("status", status);
				writer.EndObject();
			}

			public override bool fatalApi { get { return false; } }
		}

		/// <summary>
		/// フレンドリスト取得
		/// </summary>
		public class List : ApiBase
		{
			List<dmFriendData> friends_ = new List<dmFriendData>();

			override public string endPoint { get { return "/friend/list"; } }
			override public Method method { get { return Method.Get; } }

			public List<dmFriendData> friends { get { return friends_; } }

			public override bool Parse(JSONObject json)
			{
				if (!json.IsObject) { return false; }

				// The friends key is tried first, and list only when friends is missing; a reply
				// with neither key fails.
				if (json.HasField("friends"))
				{
					if (!JsonTool.ParseList(json["friends"], ref friends_)) { return false; }
				}
				else if (json.HasField("list"))
				{
					if (!JsonTool.ParseList(json["list"], ref friends_)) { return false; }
				}
				else
				{
					// key がない場合
					return false;
				}
				return true;
			}

			public override void Write(JsonTool.Writer writer)
			{
			}
		}

		/// <summary>
		/// フレンド許可/拒否
		/// </summary>
		public class Permit : ApiBase
		{
			public enum Response
			{
				apply = 0,
				deny = 1,
			}
			public enum Result
			{
				Success = 0,
				NotFound = 10,
				LimitOver = 11,
				MyLimitOver = 12,
				AlreadyFriend = 13,
				Done = Success,
			}
			private string friend_id_;
			private string friend_name_;
			private Response response_;
			private int result_;

			public Permit(string friend_id, string friend_name, Response response)
			{
				friend_id_ = friend_id;
				friend_name_ = friend_name;
				response_ = response;
				SetPostData(new PostData(friend_id, response));
			}
			public static string Result2String(Result r)
			{
				switch(r)
				{
				case Result.Success:       return "フレンドになりました";
				case Result.NotFound:      return "フレンドコードが見つかりませんでした";
				case Result.LimitOver:     return "相手のフレンド数が上限に達していました";
				case Result.MyLimitOver:   return "フレンド数が上限に達しています";
				case Result.AlreadyFriend: return "既にフレンドでした";
				}
				return "不明なエラーです";
			}
			/// <summary>
			/// Takes the raw code so that values with no Result name can be checked; 0 and 10 to 13
			/// are expected answers, and everything else is an error.
			/// </summary>
			public static bool IsApiError(int r)
			{
				switch(r)
				{
				case 0:
				case 10:  // Result.NotFound:
				case 11: // Result.LimitOver
				case 12: // Result.MyLimitOver
				case 13: // Result.AlreadyFriend
					return false;
				}
				return true;
			}

			override public string endPoint { get { return "/friend/permit"; } }
			override public Method method { get { return Method.Post; } }

			public string friend_id { get { return friend_id_; } }
			public string friend_name { get { return friend_name_; } }
			public Response response { get { return response_; } }
			public Result result { get { return (Result)result_; } }
			public string resultMessage { get { return Result2String(result); } }
			public bool isApiError { get { return IsApiError(result_); } }

			/// <summary>
			/// Requires an integer status but accepts any value. result_ changes only after a
			/// successful read, and isApiError separates known answers from the rest.
			/// </summary>
			public override bool Parse(JSONObject json)
			{
				if (!json.IsObject)
				{
					return false;
				}
				int result = 0;
				if (!json.GetField(ref result, "status"))
				{
					return false;
				}
				result_ = result;
				return true;
			}

			public override void Write(JsonTool.Writer writer)
			{
			}

			public override bool fatalApi { get { return false; } }

			/// <summary>
			/// The body Permit sends: the friend id, plus the Response value under the permit key.
			/// </summary>
			class PostData : JsonTool.IJsonConvetable
			{
				string friend_id;
				Response response;

				public PostData(string friend_id, Response response)
				{
					this.friend_id = friend_id;
					this.response = response;
				}

				public bool Parse(JSONObject json)
				{
					if (!json.IsObject) { return false; }
					if (!json.GetField(ref friend_id, "friend_id")) { return false; }
					if (!JsonTool.TryParse<Response>(json["permit"], ref response)) { return false; }
					return true;
				}

				public void Write(JsonTool.Writer writer)
				{
					writer.BeginObject();
					writer.Write("friend_id", friend_id);
					writer.Write("permit", response);
					writer.EndObject();
				}
			}
		}
	}
}
