// Stands in for MonsterLove StateMachine's StateMapping (only the type is used).
namespace MonsterLove.StateMachine
{
    public class StateMapping { }
}
