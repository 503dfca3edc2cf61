// Stand-in for the directional blur pixel shader: Silverlight's renderer runs it and is not rebuilt
// here, so it only holds its angle.
namespace System.Windows.Media.Effects
{
    public class DirectionalBlurEffect : Effect
    {
        public double Angle { get; set; }
    }
}
