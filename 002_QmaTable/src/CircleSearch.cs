/// <summary>
/// Empty scene class; all behaviour comes from its base classes.
/// </summary>
public class CircleSearch : CircleSceneBase {

}
