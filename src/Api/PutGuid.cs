/*
 * Posts the player's guid as {"guid": ...} and ignores the reply body; fatalApi returns false for
 * this call.
 */
namespace Api{
	public class PutGuid:ApiBase{
		public PutGuid(){
			// The guid is read once here, so a guid set on dmPlayer after construction is not the
			// one sent.
			SetPostData(new PostData(dmPlayer.Instance.guid));
		}

		public override string endPoint {
			get { return "/putguid"; }
		}

		public override Method method {
			get { return Method.Post; }
		}

		public override bool fatalApi {
			get{ return false; }
		}

		public override bool Parse(JSONObject json) {
			return true;
		}

		public override void Write(JsonTool.Writer writer){
		}

		private class PostData:JsonTool.IJsonConvetable{
			public string guid;
			public PostData(string guid){
				this.guid=guid;
			}
			public bool Parse(JSONObject json) {
				if(!json.IsObject)return JsonTool.Log("postdata must be object", false);
				return json.GetField(ref this.guid, "guid")||JsonTool.Log("must be guid", false);
			}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<string>("guid", this.guid);
				writer.EndObject();
			}
		}
	}//class PutGuid
}//namespace Api
