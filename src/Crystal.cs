/*
 * Holds one crystal tile sprite, gives it a random colour type on reset and animates it into its
 * slot with a short dip and settle.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
    public class Crystal : Node
    {
        public bool isOnFire;
        
        public SpriteTile _sprite;
        public CrystalType _crystalType;
        public ParticleSystem _fireNode;
        
        public static readonly Vector2 CRYSTAL_SIZE = new Vector2(94, 94);
        public static readonly Vector2 CRYSTAL_TEX_PADDING = new Vector2(10, 10);

        static readonly int CRYSTAL_TEX_OFFSET = 114;

        public Crystal(SpriteTile sprite, Vector2 crystalSize)
        {
            _sprite = sprite;
            _sprite.Quad.S = crystalSize;
            _sprite.CenterSprite();
            Reset();

        }

        public override void OnEnter()
        {
        }

        public void Reset()
        {
            // Next() is never negative, so the cast always yields a type value from 1 to 5.
            SetCrystalType((CrystalType)(CIConfig.RANDOM.Next() % 5 + 1));
            
            _sprite.StopAllActions();
            _sprite.Position = Position;
            _sprite.Scale = new Vector2(0.6f);
        }

        public void SetCrystalType(CrystalType type)
        {
            _crystalType = type;
            // Each type selects a tile just past a fixed atlas offset, 115 to 119 for values 1 to
            // 5, which SetTile splits into column and row.
            TextureCache.SetTile(_sprite, CRYSTAL_TEX_OFFSET + (int)_crystalType);
        }

        public void MoveFrom(Vector2 position, int feedDirection)
        {
            _sprite.Position = position;
           
            Sequence seq = new Sequence();
            // The sprite first moves 10 units against feedDirection, so feedDirection 1 aims 10
            // below Position.Y, then returns to Position, each leg taking 0.3 seconds.
            seq.Add(new MoveTo(new Vector2(Position.X, Position.Y + 10 * -feedDirection), 0.3f));
            seq.Add(new MoveTo(new Vector2(Position.X, Position.Y), 0.3f));
            _sprite.RunAction(seq);
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
