/*
 * Event data that hands a list of friend profiles to OnFriendListUpdated handlers; the list is
 * stored by reference.
 */
using GameLogic;
using static GameLogic.Utility.Logger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BradeVik.KillerQueenX
{
    using Profile = GameLogic.Profile;
    public class FriendListUpdatedEventArgs : EventArgs
    {
        public List<Profile> friends;

        public FriendListUpdatedEventArgs(List<Profile> friends)
        {
            this.friends = friends;
        }
    }
}
