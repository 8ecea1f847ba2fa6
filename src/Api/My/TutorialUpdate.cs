/*
 * Posts a tutorial step, by default the player's current one, and applies the step the server
 * returns. Parse treats any step of 6 or more, a negative step, or a true tutorialEnd flag as
 * finished: the step becomes 6 and tutorialEnd is set. Done fires dmAppsFlyer.TutorialEvent before
 * passing the status to the base class.
 */
using UnityEngine;

namespace Api.My {
	public class TutorialUpdate : ApiBase {
		public TutorialUpdate() : base()
		{
			SetPostData(new PostData(dmPlayer.Instance.tutorial));
		}
		public TutorialUpdate( dmPlayer.Tutorial tutorial ) : base()
		{
			SetPostData( new PostData( tutorial ) );
		}
		public override string endPoint { get { return "/my/tutorial"; } }
		public override Method method { get { return Method.Post; } }

		private dmPlayer.Tutorial tutorial_;
		public dmPlayer.Tutorial tutorial { get { return tutorial_; } }

		private bool tutorialEnd_;
		public bool tutorialEnd { get { return tutorialEnd_; } }

		public override bool Parse( JSONObject json )
		{
			if( !json.IsObject ) {
				return false;
			}
			// A reply with no "tutorial" field leaves step 0, unless tutorialEnd forces 6.
			int		tutorial	= 0;
			tutorial_			= dmPlayer.Tutorial.TutorialEnd;
			tutorialEnd_		= false;

			if( json.HasField( "tutorial" ) ) {
				if( !json.GetField( ref tutorial, "tutorial" ) ) {
					return false;
				}
			}
			if( json.HasField( "tutorialEnd" ) ) {
				if( !json.GetField( ref tutorialEnd_, "tutorialEnd" ) ) {
					return false;
				}
			
			}
			// E.g. tutorial 3 with no end flag stays 3, while tutorial 7 becomes 6 with
			// tutorialEnd true.
			if( tutorial < 0 || tutorial >= 6 || tutorialEnd ) {
				tutorial = 6;
				tutorialEnd_ = true;
			}

			tutorial_ = (dmPlayer.Tutorial)tutorial;
			dmPlayer.Instance.tutorial = tutorial_;
			return true;
		}

		public override void Done(Status status)
		{
			// Runs for every status, not only for success.
			dmAppsFlyer.TutorialEvent();
			base.Done(status);
		}

		public override void Write(JsonTool.Writer writer)
		{
		}

		/// <summary>
		/// Request body of the form {"tutorial":n}, holding the step as an int.
		/// </summary>
		private class PostData : JsonTool.IJsonConvetable {
			int		tutorial;

			public PostData( dmPlayer.Tutorial tutorial )
			{
				this.tutorial = (int)tutorial;
			}
			public bool Parse( JSONObject json )
			{
				if( !json.IsObject )	{ return false; }

				if( !json.GetField( ref tutorial, "tutorial" ) ) {
					return false;
				}

				return true;
			}
			public void Write( JsonTool.Writer writer )
			{
				writer.BeginObject();
				writer.Write( "tutorial", tutorial );
				writer.EndObject();
			}
		}
	}
}
