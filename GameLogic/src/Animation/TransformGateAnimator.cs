/*
 * Animates a transform gate made of three layers: slot 0 is the gate itself, and slots 1 and 2 are
 * the sword and upgrade labels. While the gate is occupied it stays closed. The label matching
 * selectedUpgradeIndex is shown as selected, or confirmed once the gate's selection is locked, and
 * the other label is shown unselected. When the occupant leaves, the gate opens and the chosen
 * label is shown confirmed. After the opening duration, all three layers return to idle.
 * AnimatorTypeForUpgrade maps an upgrade to a label animator type.
 */
namespace GameLogic.Animation
{
    public static class TransformGateAnimator
    {
        public static ConfigMap gateConfigMap = null;
        public static ConfigMap upgradeConfigMap = null;

        public static void Update(Game game, Entity entity, float dT)
        {
            var gateData = entity.animationData[0]; // Gate
            var swordLabelData = entity.animationData[1]; // Sword Label
            var upgradeLabelData = entity.animationData[2]; // Upgrade Label

            gateData.animationCurrentTime += dT;
            swordLabelData.animationCurrentTime += dT;
            upgradeLabelData.animationCurrentTime += dT;

            var states = Game.animationStates;

            if (entity.isOccupied == true)
            {
                // The gate is looked up by entity id on every occupied tick, because
                // selectionLocked is read from the gate record, not from the entity.
                TransformGate gate = game.gameState.GetGateByEntityID(entity.id);

                if (gateData.animationState != states.closed)
                {
                    AnimatorHelper.TransitionToNewState(gateData, states.closed);
                }

                // Index 0 selects the sword label, and any other index selects the upgrade label.
                if (entity.selectedUpgradeIndex == 0)
                {
                    if (gate.selectionLocked == true)
                    {
                        UpdateSelectedState(swordLabelData, states.confirmed);
                    }
                    else
                    {
                        UpdateSelectedState(swordLabelData, states.selected);
                    }
                    UpdateSelectedState(upgradeLabelData, states.unselected);
                }
                else
                {
                    if (gate.selectionLocked == true)
                    {
                        UpdateSelectedState(upgradeLabelData, states.confirmed);
                    }
                    else
                    {
                        UpdateSelectedState(upgradeLabelData, states.selected);
                    }
                    UpdateSelectedState(swordLabelData, states.unselected);
                }
            }
            else
            {
                // Opening starts only from the closed state, so a gate in any other state that is
                // not occupied keeps its current gate state.
                if (gateData.animationState == states.closed)
                {
                    AnimatorHelper.TransitionToNewState(gateData, states.opening);

                    if (entity.selectedUpgradeIndex == 0)
                    {
                        if (swordLabelData.animationState != states.confirmed)
                        {
                            UpdateSelectedState(swordLabelData, states.confirmed);
                        }
                    }
                    else
                    {
                        if (upgradeLabelData.animationState != states.confirmed)
                        {
                            UpdateSelectedState(upgradeLabelData, states.confirmed);
                        }
                    }
                }
                else if (gateData.animationState == states.opening)
                {
                    // The gate's own opening duration decides the moment for all three layers, so
                    // the labels return to idle together with the gate.
                    if (gateData.animationCurrentTime >= gateConfigMap[states.opening].duration)
                    {
                        AnimatorHelper.TransitionToNewState(gateData, states.idle);
                        AnimatorHelper.TransitionToNewState(swordLabelData, states.idle);
                        AnimatorHelper.TransitionToNewState(upgradeLabelData, states.idle);
                    }
                }
            }


            AnimatorHelper.UpdateCurrentTime(gateData, gateConfigMap);
            // Both labels share upgradeConfigMap for their timing.
            AnimatorHelper.UpdateCurrentTime(swordLabelData, upgradeConfigMap);
            AnimatorHelper.UpdateCurrentTime(upgradeLabelData, upgradeConfigMap);
        }

        /// <summary>
        /// Skips the transition when the label is already in the requested state.
        /// </summary>
        static void UpdateSelectedState(Data data, int state)
        {
            if (data.animationState != state)
            {
                AnimatorHelper.TransitionToNewState(data, state);
            }
        }

        public static AnimatorType AnimatorTypeForUpgrade(Upgrade upgrade)
        {
            // Upgrade types without a case below keep the no-upgrade animator type.
            var animatorType = AnimatorType.TransformGateNoUpgrade;

            switch (upgrade.type)
            {
                case (Upgrade.Type.Sword): animatorType = AnimatorType.TransformGateSwordUpgrade; break;
                case (Upgrade.Type.MorningStar): animatorType = AnimatorType.TransformGateMorningStarUpgrade; break;
                case (Upgrade.Type.Laser): animatorType = AnimatorType.TransformGateLaserUpgrade; break;
                case (Upgrade.Type.Speed): animatorType = AnimatorType.TransformGateSpeedUpgrade; break;
                case (Upgrade.Type.Shield): animatorType = AnimatorType.TransformGateShieldUpgrade; break;
                case (Upgrade.Type.Lance): animatorType = AnimatorType.TransformGateLanceUpgrade; break;
            }

            return animatorType;
        }
    }
}
