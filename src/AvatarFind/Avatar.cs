/*
 * Builds and updates one 3D avatar. The constructor picks a description and a renderer: the
 * signed-in player's avatar loaded asynchronously, a premade one read from DefaultAvatar.txt, or a
 * random one for non-user avatars. For a user avatar with a profile, Description and Renderer stay
 * unset until the LoadAvatarDescription callback fills them, and Update skips positioning until
 * Description exists. Each Update rebuilds the collision volume and World for GameplayScreen.mode,
 * moves by Velocity, then advances Animation. The static isMenu, isPremadeAvatar and
 * menuPlayerIndex are shared by every avatar, so isMenu must be set before the avatars it affects
 * are built.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Extensions;

namespace AvatarFind
{
    public class Avatar
    {
        public enum CollisionMode { Box, Sphere }
        /// <summary>
        /// When true, Update only advances the animation and leaves position, bounds and World
        /// untouched.
        /// </summary>
        public static bool isMenu = false;
        /// <summary>
        /// Set once any avatar falls back to the premade description and never reset here, so it
        /// stays true for the rest of the run.
        /// </summary>
        public static bool isPremadeAvatar = false;


        const float PongMinX = -2.75f;
        const float PongMaxX = 2.6f;

        const float PongMinY = -1.75f;
        const float PongMaxY = 0.15f;

        public int Index;
        public bool IsUser;
        public bool loopAnimation;
        public static PlayerIndex? menuPlayerIndex;

        public bool celebrateAnimation;

        public int Row;
        /// <summary>
        /// rotationSpeed is a random multiplier in [0,1) set in the constructor; Rows, JailLineup,
        /// Sliders and the sphere branch scale rotation by it, so avatars given the same rotation
        /// turn by different amounts.
        /// </summary>
        public float rotation, futureRotation, rotationSpeed, futurePositionZ;

        static Random random = new Random();
        public Matrix World;
        public Vector3 position;

        public CollisionMode collisionMode = CollisionMode.Box;

        /// <summary>
        /// Gets the animation that controls this avatar.
        /// </summary>
        public IAvatarAnimation Animation { get; set; }

        public IAvatarAnimation IdleAnimation { get; set; }
        public IAvatarAnimation RunAnimation { get; set; }

        /// <summary>
        /// Gets an avatar description.
        /// </summary>
        public AvatarDescription Description { get; private set; }

        /// <summary>
        /// Gets an avatar renderer.
        /// </summary>
        public AvatarRenderer Renderer { get; private set; }

        public BoundingBox BoundingBox { get; set; }
        public BoundingSphere BoundingSphere { get; set; }

        public Vector3 Velocity { get; set; }

        public float speed;

        public Avatar(bool isUser, PlayerIndex playerIndex)
        {
            IsUser = isUser;

            // The static menuPlayerIndex is recorded only for a user avatar created while the menu is
            // shown.
            if(isUser && isMenu)
                menuPlayerIndex = playerIndex;

            // Check if the avatar belongs to a local player.
            if (isUser)
            {
                SignedInGamer gamer = SignedInGamer.SignedInGamers[playerIndex];

                Renderer = null;
                // Loading an avatar description and creating a new avatar renderer are
                // very time consuming process. We should start loading as soon as possible.

                if (Engine.NoProfile || SignedInGamer.SignedInGamers[playerIndex] == null)
                {
                    Description = new AvatarDescription(LoadAvatarDescriptionString());
                    Renderer = new AvatarRenderer(Description, true);
                    
                    isPremadeAvatar = true;
                    
                }
                else
                {
                    // Start loading the local gamer's avatar.
                    AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription,
                        null);

                   
                }
            }
            else
            {
                Description = AvatarDescription.CreateRandom();
                Renderer = new AvatarRenderer(Description, false);
            }

            // random.Next(7) yields 0 to 6, cast to the first seven preset values. Only non-user
            // avatars start on it; a user avatar's Animation must be assigned before Update, which
            // calls Animation.Update unconditionally.
            IdleAnimation = new AvatarAnimation((AvatarAnimationPreset)random.Next(7));
            if(!isUser)
                Animation = IdleAnimation;
            rotationSpeed = (float)random.NextDouble();

        }

        /// <summary>
        /// Callback method called when the avatar has been loaded.
        /// </summary>
        void LoadAvatarDescription(IAsyncResult result)
        {
            // End the call to load the avatar.
            Description = AvatarDescription.EndGetFromGamer(result);

            // Create a new avatar renderer.
            if (Description.IsValid)
            {
                // Runs when BeginGetFromGamer completes; an invalid description falls back to the
                // premade one.
                Renderer = new AvatarRenderer(Description, isMenu);
            }
            else
            {
                Description = new AvatarDescription(LoadAvatarDescriptionString());
      
   
                Renderer = new AvatarRenderer(Description, true);
                isPremadeAvatar = true;
            }
        }

        public void Update(TimeSpan time)
        {
            if (!isMenu)
            {
                Vector3 boundingBoxWidth = new Vector3(0.25f, 0, 0.25f);
                if (Description != null) // If the avatar has been set then proceed.
                {
                    if (collisionMode == CollisionMode.Box)
                    {
                        // The footprint is 0.5 wide, centred on position in X and Z, rising
                        // Description.Height from position.Y; for position (1,0,2) and height 1.8
                        // the box runs from (0.75,0,1.75) to (1.25,1.8,2.25).
                        BoundingBox = new BoundingBox(position - boundingBoxWidth, position
                            + new Vector3(0.5f, Description.Height, 0.5f) - boundingBoxWidth);

                        switch (GameplayScreen.mode)
                        {
                            case GameMode.Rows:
                            case GameMode.JailLineup:
                            case GameMode.Sliders:
                                World = Matrix.CreateRotationY(rotation * rotationSpeed)
                                  * Matrix.CreateTranslation(position);
                                break;

                            case GameMode.Pong:
                            case GameMode.Stampede:
                                World = Matrix.CreateRotationZ(rotation)
                                  * Matrix.CreateTranslation(position);
                                break;

                            // CircleTime ignores position: the 1.65 offset along World.Forward
                            // uses the World from the previous Update, so the result depends on
                            // what World held before this call.
                            case GameMode.CircleTime:
                                World = Matrix.CreateRotationY(rotation)
                                  * Matrix.CreateTranslation(World.Forward * 1.65f)
                                  * Matrix.CreateTranslation(new Vector3(0, -1.25f, 0));
                                break;
                            // AroundTheWorld likewise offsets by the previous World.Up and uses
                            // the fixed height PongMinY instead of position.
                            case GameMode.AroundTheWorld:
                                World = Matrix.CreateRotationZ(rotation)
                                  * Matrix.CreateTranslation(World.Up)
                                  * Matrix.CreateTranslation(new Vector3(0, PongMinY, 0));
                                break;
                            case GameMode.DNA:
                                World = Matrix.CreateRotationZ(rotation)
                                  * Matrix.CreateTranslation(World.Up)
                                  * Matrix.CreateTranslation(position);
                                break;

                            default:
                                break;
                        }
                    }
                    else
                    {
                        // The sphere is centred 0.65 along the previous World's up axis with
                        // radius half the avatar height, so it lags World by one Update.
                        BoundingSphere = new BoundingSphere(World.Translation + World.Up * 0.65f, Description.Height / 2f);
                        World = Matrix.CreateRotationZ(rotation * rotationSpeed)
                          * Matrix.CreateTranslation(-World.Up)
                          * Matrix.CreateTranslation(position);
                    }
                    if (Velocity != Vector3.Zero)
                    {
                        // Movement is a fixed 1% of Velocity per Update call, not scaled by
                        // elapsed time.
                        position += Velocity * 0.01f;
                    }
                }
            }
            // Update the animation.
            Animation.Update(time, loopAnimation);
        }

        //This method returns the default avatar
        public byte[] LoadAvatarDescriptionString()
        {
            // DefaultAvatar.txt holds one decimal byte per line, read in order into a 1021-byte
            // buffer; each line must parse with Convert.ToByte, and slots after the last line stay
            // zero.
            byte[] avatarDescriptionArray = new byte[1021];
            
            StreamReader originalFile = File.OpenText("DefaultAvatar.txt");
            string streamLine = string.Empty;
          
            int i = 0;
            while ((streamLine = originalFile.ReadLine()) != null)
            {
                avatarDescriptionArray[i] = Convert.ToByte(streamLine);
                i++;
            }
            originalFile.Dispose();
            return avatarDescriptionArray;
        }
    }
}
