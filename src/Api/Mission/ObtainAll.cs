namespace Api.Mission {
/// <summary>
/// Claims the rewards of every cleared mission at once. No body; the reply is read as Obtain's.
/// </summary>
public class ObtainAll : Obtain {
	public ObtainAll() : base() {
	}

	public override string endPoint {
		get { return "/mission/obtainall"; }
	}

	public override void Write( JsonTool.Writer writer ) {
	}
}
}
