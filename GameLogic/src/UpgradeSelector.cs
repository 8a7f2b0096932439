/*
 * Turns one frame of controller input at an upgrade gate into the index of the chosen upgrade, or
 * into no choice. GetSelectedUpgrade picks an index by one of three schemes (a same-type shortcut,
 * bumper presses, or d-pad and analog stick) and passes it to ValidSelection, which rejects offers
 * that are unavailable or duplicate a speed boost or shield the gate entity already has. The
 * gate's selectionLocked flag is shared state: once an input frame carries the action button,
 * later calls return false without touching selectionIndex.
 */
using System;
using GameLogic.Math;
using GameLogic.ServerCommands;

namespace GameLogic
{
    public class UpgradeSelector
    {
        public const int LeftSelectionIndex = 0;
        public const int RightSelectionIndex = 1;
        /// <summary>
        /// Stick length the analog input must exceed before it selects anything; while it is 0, any
        /// nonzero stick deflection counts.
        /// </summary>
        public static float selectionMenuMagnitude;

        public static bool alwaysShowMenu
        {
            get
            {
                return Game.gameConfiguration.alwaysShowUpgradeMenu;
            }
        }

        /// <summary>
        /// Returns true and writes selectionIndex only for a valid choice; on false the ref keeps
        /// whatever the caller passed in. The action button locks the gate even when the chosen
        /// offer is invalid or nothing was chosen.
        /// </summary>
        public static bool GetSelectedUpgrade(InputCommand currentInputCommand, InputCommand lastInputCommand, Entity gateEntity, TransformGate gate, ref uint selectionIndex)
        {
            var success = false;

            if (!gate.selectionLocked)
            {
                var index = 0;
                var pos = new Vector2(currentInputCommand.leftAnalogX, currentInputCommand.leftAnalogY);

                // When both offers have the same type, the left offer is chosen directly,
                // with the same validity check and action lock as any other selection.
                if (gate.upgrades[LeftSelectionIndex].type == gate.upgrades[RightSelectionIndex].type)
                {
                    index = LeftSelectionIndex;
                    success = ValidSelection(gate, gateEntity, index);
                    if (currentInputCommand.action)
                    {
                        gate.selectionLocked = true;
                    }
                    if (success)
                    {
                        selectionIndex = (uint)index;
                    }
                    return success;
                }

                if (Game.gameConfiguration.bumpersChooseUpgrade)
                {
                    // The bumpers' button bits are tested only on the press edge between the last
                    // input and the current one.
                    if (InputCommand.ButtonPressed(InputCommand.Flags.QuinaryAction, currentInputCommand, lastInputCommand))
                    {
                        index = LeftSelectionIndex;
                        success = ValidSelection(gate, gateEntity, index);
                    }
                    else if (InputCommand.ButtonPressed(InputCommand.Flags.SenaryAction, currentInputCommand, lastInputCommand))
                    {
                        index = RightSelectionIndex;
                        success = ValidSelection(gate, gateEntity, index);
                    }
                }
                else
                {
                    //intial UPGRADE
                    if (pos.magnitude == 0 && (currentInputCommand.left || currentInputCommand.right))
                    {
                        index = currentInputCommand.left ? LeftSelectionIndex : RightSelectionIndex;
                        success = ValidSelection(gate, gateEntity, index);
                    }
                    else if (pos.magnitude > selectionMenuMagnitude)
                    {
                        // An upgradeCount other than 1 or 2 leaves index at 0, the left offer.
                        switch (gate.upgradeCount)
                        {
                            case 1:
                                index = LeftSelectionIndex;
                                break;

                            case 2:
                                index = HandleTwoUpgrades(pos, gate.upgrades);
                                break;
                        }

                        success = ValidSelection(gate, gateEntity, index);
                    }
                }

                if (currentInputCommand.action)
                {
                    gate.selectionLocked = true;
                }

                if (success)
                {
                    selectionIndex = (uint)index;
                }
            }
            return success;
        }

        /// <summary>
        /// Atan2 gives radians in (-π, π]; with x &lt; 0, only angles above 0.75π, the upper-left
        /// wedge near the horizontal, pick left. For example (-1, 0.2) gives about 168.7° and picks
        /// left, (-1, -0.2) gives about -168.7° and picks right, and (-0.5, 1) gives about 116.6°
        /// and picks right. Every x &gt;= 0 picks right.
        /// </summary>
        static int HandleTwoUpgrades(Vector2 pos, Upgrade[] upgrades)
        {
            var index = LeftSelectionIndex; // won't matter
            // cross over to the left at 135 degrees
            var alpha = System.Math.Atan2(pos.y, pos.x);
            if (pos.x < 0)
            {
                var value = System.Math.PI * 2 * 0.375;
                if (alpha > value)
                {
                    //Left
                    index = LeftSelectionIndex;
                }
                else
                {
                    //Right
                    index = RightSelectionIndex;
                }
            }
            else
            {
                index = RightSelectionIndex;
            }
            return index;
        }

        static bool ValidSelection(TransformGate gate, Entity gateEntity, int index)
        {
            var valid = true;
            var upgrade = gate.upgrades[index];
            if (!upgrade.available)
            {
                valid = false;
            }
            else
            {
                if (gateEntity.hasSpeedBoost && upgrade.type == Upgrade.Type.Speed)
                {
                    valid = false;
                }
                else if (gateEntity.hasShield && upgrade.type == Upgrade.Type.Shield)
                {
                    valid = false;
                }
            }

            return valid;
        }
    }
}
