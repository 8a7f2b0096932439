/*
 * Holds one animation slot's state id, animator type and current time, all serialized as game
 * state, with the time delta-encoded as a quantized float. The index constants pick slots in an
 * entity's animationData. The values 1 and 2 are each shared by several names, so what a slot
 * means depends on which animator drives the entity.
 */
using GameLogic.Utility;

namespace GameLogic.Animation
{
    [GameStateSerializerObject]
    public class Data
    {
        public const int MainIndex = 0;
        public const int OfferBerryIndex = 1;
        public const int WingIndex = 1;
        public const int WeaponIndex = 2;
        public const int LeftUpgradeIndex = 1;
        public const int RightUpgradeIndex = 2;

        [GameStateSerializerField]
        public int animationState;

        [GameStateSerializerField]
        public AnimatorType animatorType;

        [GameStateSerializerField(deltaEncodingType = GameStateSerializer.DeltaEncodingType.QuantizedFloat)]
        public float animationCurrentTime;

        public void Initialize(AnimatorType animatorType = AnimatorType.None,
            int animationState = -1639184457,
            float animationCurrentTime = 0)
        {
            this.animatorType = animatorType;
            this.animationState = animationState;
            this.animationCurrentTime = animationCurrentTime;
        }

        /// <summary>
        /// Copies all three serialized fields into the target.
        /// </summary>
        public void CopyTo(Data data)
        {
            data.animationState = this.animationState;
            data.animatorType = this.animatorType;
            data.animationCurrentTime = this.animationCurrentTime;
        }
    }
}
