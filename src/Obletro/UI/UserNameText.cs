/*
 * Greeting label showing the logged-in user's full name. It is refreshed when enabled and on each
 * LoggedIn event while enabled.
 */
using Obletro.Login;
using TMPro;
using UnityEngine;
using Zenject;

namespace Obletro.UI
{
    public class UserNameText : MonoBehaviour
    {
        [Inject] private OAuthAuthorizer oAuthAuthorizer;
        [SerializeField] private TMP_Text text;
        
        private void OnEnable()
        {
            oAuthAuthorizer.LoggedIn.AddListener(OnLoggedIn);
            // Shows the current user at once instead of waiting for a login event. CurrentUser
            // must be set here, since its FullName is read.
            OnLoggedIn(oAuthAuthorizer.CurrentUser);
        }

        private void OnDisable()
        {
            oAuthAuthorizer.LoggedIn.RemoveListener(OnLoggedIn);
        }

        private void OnLoggedIn(Data.Api.Model.User user)
        {
            text.text = $"Welkom {user.FullName}!";
        }
    }
}
