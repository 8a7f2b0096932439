/*
 * Request body that adds a user, by id, to a custom match.
 */
namespace GameLogic.WebService.Model
{
    public static class AddToCustomMatch
    {
        public class Request
        {
            public string userId;
        }
    }
}
