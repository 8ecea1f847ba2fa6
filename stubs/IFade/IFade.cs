// Stand-in for the fade helper's IFade interface, which FadeUI implements. See README.md.
public interface IFade
{
    float Range { get; set; }
}
