/*
 * Sends a guid and mail address to the authenticated /refund endpoint and turns the numeric status
 * in the reply into a Status value. status starts as Fatal and keeps that value until Parse reads
 * a reply; any code other than the four known ones also becomes Fatal.
 */
namespace Api {
    public class Refund : ApiBase {
        public Refund(string guid, string mailaddr) {
            // Starts as Fatal so a request that never gets a parsed reply does not report success.
            status = Status.Fatal;
            SetPostData(new PostData(guid, mailaddr));
        }

        public override string endPoint {
            get {
                return("/refund");
            }
        }

        public override Method method {
            get {
                return(Method.Post);
            }
        }

        public override bool authApi {
            get {
                return(true);
            }
        }

        // 課金関連なので、例外時のクエスト表示を省く
        public override bool fatalApi {
            get {
                return(false);
            }
        }


        public Status status { get; private set; }

        public enum Status {
            Success = 0,
            NoPayedStone = 402,
            NotFoundUser = 404,
            SendMailFailure = 500,
            Fatal = -1,
        };

        /// <summary>
        /// Fails only when the status field is missing; any other number is accepted. Example: 402
        /// gives NoPayedStone, while 403 gives Fatal and Parse still returns true.
        /// </summary>
        public override bool Parse(JSONObject json) {
            int intValue = 0;
            if (json.GetField(ref intValue, "status") == false) { return(false); }
            Status jsonStatus = (Status)intValue;
            switch (jsonStatus) {
                case Status.NoPayedStone:
                case Status.NotFoundUser:
                case Status.Success:
                case Status.SendMailFailure: {
                    status = (Status)intValue;
                } break;
                default: {
                    status = Status.Fatal;
                } break;
            }

            return(true);
        }

        public override void Write(JsonTool.Writer writer) {
        }

        /// <summary>
        /// Request body with the guid and mail address.
        /// </summary>
        class PostData : JsonTool.IJsonConvetable {

            public string guid   { get; private set; }
            public string mailaddr { get; private set; }
            public PostData() { }
            public PostData(string guid, string mailaddr) {
                this.guid = guid;
                this.mailaddr = mailaddr;
            }

            /// <summary>
            /// Reads into locals and assigns only after both fields succeed, so a failed parse
            /// leaves the earlier guid and mailaddr unchanged.
            /// </summary>
            public bool Parse(JSONObject json) {
                string guid     = null;
                string mailaddr = null;

                if (json.IsObject == false) { return(false); }
                if (json.GetField(ref guid, "guid") == false) { return(false); }
                if (json.GetField(ref mailaddr, "mailaddr") == false) { return(false); }
                this.guid   = guid;
                this.mailaddr = mailaddr;
                return(true);
            }

            public void Write(JsonTool.Writer writer) {
                writer.BeginObject();
                writer.Write("guid", this.guid);
                writer.Write("mailaddr", this.mailaddr);
                writer.EndObject();
            }
        }

    }
}
