using Solitaire.Login.Controller;
using Solitaire.MainMenu.Controller;
using Xunit;

namespace Tests
{
    public class SignInTests
    {
        [Fact]
        public void GuestGoesToTheMenuWithBillingAccount()
        {
            using (var h = new Harness())
            {
                Assert.Equal(LoginState.StateName, h.State);
                h.Call("LoginView.CallOnGuestPress");
                h.Until(() => h.State == MainMenuState.StateName);
                h.Until(() => Example.Program.Show().Contains("Coins: 1000"));
                Assert.Contains("NameText: Guest", Example.Program.Show());
            }
        }
    }
}
