/// <summary>
/// On destroy, applies the effect index over the radius, then runs the base destroy.
/// </summary>
public class SvEffect : SvThrown {
	public byte effectIndex;
	public float radius;
    public override void Destroy(){
		EffectRadius (effectIndex, radius);
		base.Destroy ();
	}
}
