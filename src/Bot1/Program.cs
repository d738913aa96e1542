/*
 * Runs a Telegram bot from the console: it wires event handlers, polls until Enter is pressed,
 * logs incoming text, answers /start with a greeting and /meme with a random local image.
 */
using System;
using System.IO;
using System.Linq;
using Telegram.Bot;
using Telegram.Bot.Args;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.InputFiles;

namespace Bot1
{
    partial class Program
    {
        private static TelegramBotClient Bot;
        static void Main(string[] args)
        {
            Bot = new TelegramBotClient("YOUR_BOT_TOKEN");
            Bot.OnMessage += BotOnMessageReceived;
            Bot.OnCallbackQuery += BotOnCallbackQueryReceived;
            // .Result blocks until the bot identity arrives, so a rejected token throws here
            // before polling starts.
            var me = Bot.GetMeAsync().Result;
            Console.WriteLine(me.FirstName);
            Bot.StartReceiving();
            // Handlers run while polling; this read keeps the process alive.
            Console.ReadLine();
            Bot.StopReceiving();
            
        }

        private static void BotOnMessageReceived(object sender, MessageEventArgs e)
        {
            var message = e.Message;
            if(message.Type != MessageType.Text)
            {
                return;
            }

            // A null LastName concatenates as empty, leaving a trailing space.
            string from = message.From.FirstName + " " + message.From.LastName;
            Console.WriteLine("{0} высрал {1}", from, message.Text);
            switch (message.Text)
            {
                case "/start":
                        Bot.SendTextMessageAsync(message.Chat.Id, "Доброе утро, мальчишки)");
                    break;
                case "/meme":
                        string path = GeneratePath();
                        var ufile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                        // The stream must outlive the upload, so it is disposed in the
                        // continuation.
                        Bot.SendPhotoAsync(message.Chat.Id, photo: new InputOnlineFile(ufile, path)).ContinueWith(t => ufile.Dispose());
                    break;
            }
        }


        private static string GeneratePath()
        {
            var rng = new Random();
            // The upper bound is exclusive, giving 0.jpg through 28.jpg, relative to the working
            // directory.
            int number = rng.Next(0, 29);
            return number.ToString() + ".jpg";
        }

    }
}
