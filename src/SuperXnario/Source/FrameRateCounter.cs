using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace XNA___SuperXnario
{
    public class FrameRateCounter : GameComponent
    {
        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;

        public FrameRateCounter(Game game, ContentManager content)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            frameCounter++;
            elapsedTime += gameTime.ElapsedGameTime;

            if (elapsedTime >= TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }
    }
}
