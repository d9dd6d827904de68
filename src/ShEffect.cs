/// <summary>
/// Shared effect projectile; SplashEffect is an empty hook and the rest comes from ShThrown.
/// </summary>
public class ShEffect : ShThrown {
	public void SplashEffect(){
	}
}
