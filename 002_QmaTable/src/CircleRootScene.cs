/// <summary>
/// Empty scene flow class; all behaviour comes from SceneFlowBase.
/// </summary>
public class CircleRootScene : SceneFlowBase
{

}
