/*
 * Component that holds an inspector-editable list of upgrade types; its Start and Update do
 * nothing.
 */
using System.Collections.Generic;
using GameLogic;
using UnityEngine;

namespace BradeVik.KillerQueenX
{
    public class UpgradeAssignment : MonoBehaviour
    {
        public List<Upgrade.Type> upgrades = new List<Upgrade.Type>();

        void Start()
        {
        
        }

        void Update()
        {
        
        }
    }
}
