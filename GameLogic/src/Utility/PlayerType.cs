/*
 * Lists player and object forms with End last, plus a preferred role: worker, either or queen.
 */
namespace GameLogic.Utility
{
    public enum PlayerType
    {
        Queen,
        Runner,
        Sword,
        Lance,
        Laser,
        MorningStar,
        PhysicalMorningStar,
        Shield,
        KFP3,
        Snail,
        End
    }
}

namespace GameLogic.WebService.Model
{
    public enum PreferredRole
    {
        Worker,
        Either,
        Queen
    }
}
