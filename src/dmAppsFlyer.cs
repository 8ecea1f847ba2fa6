/*
 * Once the player's tutorial state is TutorialEnd, sends AppsFlyer's tutorial-completion rich
 * event with that state's name as the content id.
 */
using System.Collections.Generic;
public class dmAppsFlyer
{
    public static void TutorialEvent()
    {
        if( dmPlayer.Instance.tutorial == dmPlayer.Tutorial.TutorialEnd )
        {
            var ev_name = "af_tutorial_completion";
            var ev_val = new Dictionary<string, string>();
            ev_val.Add("af_success", "1");
            ev_val.Add("af_content_id", dmPlayer.Instance.tutorial.ToString());
            AppsFlyer.trackRichEvent(ev_name, ev_val);
        }
    }
}
