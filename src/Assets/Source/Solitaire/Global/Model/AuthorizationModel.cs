/*
 * Declares an empty authorization model with no members or behavior.
 */
namespace Solitaire.Global.Model
{
    public class AuthorizationModel
    {
    }
}
