/*
 * Runs a Telegram bot that answers "/start" with a greeting and "/meme" with a photo chosen at
 * random from 50 numbered images, avoiding recent repeats per chat. Main connects, subscribes the
 * message handler and polls until a key is pressed. The handler calls GeneratePath, which reads
 * and updates the per-chat history kept in memeDictionary.
 */
using System;
using System.Collections.Generic;
using Telegram.Bot;
using Telegram.Bot.Args;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
namespace Awesome
{
    class Program
    {
        static ITelegramBotClient botClient;
        /// <summary>
        /// Maps each chat id to the image numbers already sent there, oldest first, kept to at most
        /// 20 entries.
        /// </summary>
        private static Dictionary<long, List<int>> memeDictionary = new Dictionary<long, List<int>>();

        static void Main()
        {
            botClient = new TelegramBotClient("YOUR_BOT_TOKEN");
            User me = botClient.GetMeAsync().Result;
            botClient.OnMessage += Bot_OnMessage;
            botClient.StartReceiving();
            Console.WriteLine("Press any key to exit");
            Console.ReadKey();
            botClient.StopReceiving();
        }

        /// <summary>
        /// Messages without text, such as stickers or photos, are skipped; text other than the two
        /// commands is only logged.
        /// </summary>
        static async void Bot_OnMessage(object sender, MessageEventArgs e)
        {
            if (e.Message.Text != null)
            {
                string name = e.Message.From.FirstName + " " + e.Message.From.LastName;
                Console.Write("{0} высрал {1} ", name, e.Message.Text);
                switch (e.Message.Text)
                {
                    case "/start":
                        await botClient.SendTextMessageAsync(e.Message.Chat.Id, "Доброе утро, мальчишки)");
                        break;
                    case "/meme":
                        string bugPath = "";
                        // Any failure in picking or sending the image is caught and the URL is
                        // logged, so the exception does not escape this async void handler.
                        try
                        {
                            bugPath = GeneratePath(e.Message.Chat.Id);
                            await botClient.SendPhotoAsync(e.Message.Chat, bugPath, parseMode: ParseMode.Html);
                        }
                        catch
                        {
                            Console.WriteLine("Система чуть не наебнулась:");
                            Console.WriteLine(bugPath);
                        }
                        break;
                }
            }
        }

        static string GeneratePath(long id)
        {
            Random random = new Random();
            // Upper bound is exclusive, so numbers run from 0 to 49.
            int number = random.Next(0, 50);
            if (!memeDictionary.ContainsKey(id))
                memeDictionary[id] = new List<int>();
            // Redraws until the number is not in this chat's history; with at most 20 of 50
            // numbers remembered, a free number always exists.
            while (true)
            {
                bool isNew = true;
                foreach (int used in memeDictionary[id])
                    if (used == number)
                        isNew = false;
                if (isNew)
                    break;
                number = random.Next(0, 50);
            }
            memeDictionary[id].Add(number);
            // Dropping the oldest entry keeps the history at 20, so after 21 memes the first
            // number can be drawn again.
            if (memeDictionary[id].Count > 20)
                memeDictionary[id].RemoveAt(0);
            Console.WriteLine("Ему высрали мем номер {0}", number);
            return string.Format("https://raw.githubusercontent.com/memeuser/MemeBot/main/{0}.jpg", number);
        }
    }
}
