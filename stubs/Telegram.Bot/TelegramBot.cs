// A plain stand-in for Telegram.Bot 15 and the Bot API, which can't be had here: updates are read from the
// file TELEGRAM_UPDATES names, one JSON update a line, and each call prints a line.
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot.Args;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.InputFiles;

namespace Telegram.Bot
{
    public interface ITelegramBotClient
    {
        event EventHandler<MessageEventArgs> OnMessage;
        Task<User> GetMeAsync();
        void StartReceiving();
        void StopReceiving();
        Task SendTextMessageAsync(ChatId chatId, string text);
        Task SendPhotoAsync(ChatId chatId, InputOnlineFile photo, ParseMode parseMode = ParseMode.Html);
    }

    public class TelegramBotClient : ITelegramBotClient
    {
        private volatile bool receiving;

        /// <summary>
        /// The token is ignored here, while the real client sends it with every Bot API request.
        /// </summary>
        public TelegramBotClient(string token)
        {
        }

        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<CallbackQueryEventArgs> OnCallbackQuery;

        /// <summary>
        /// This returns a fixed user without a call, where the real client asks the Bot API's
        /// getMe.
        /// </summary>
        public Task<User> GetMeAsync()
        {
            return Task.FromResult(new User { FirstName = "StandInBot" });
        }

        /// <summary>
        /// Updates come from lines of the file TELEGRAM_UPDATES names, polled every 50 ms on a
        /// background task, where the real client polls getUpdates; each call here also opens a new
        /// reader at the start of the file.
        /// </summary>
        public void StartReceiving()
        {
            receiving = true;
            FileStream file = File.Open(Environment.GetEnvironmentVariable("TELEGRAM_UPDATES"), FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
            Task.Run(() =>
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    JsonSerializerOptions options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
                    while (receiving)
                    {
                        string line = reader.ReadLine();
                        if (line == null)
                        {
                            Thread.Sleep(50);
                            continue;
                        }
                        Update update = JsonSerializer.Deserialize<Update>(line, options);
                        if (update.Message != null)
                            OnMessage?.Invoke(this, new MessageEventArgs { Message = update.Message });
                        if (update.CallbackQuery != null)
                            OnCallbackQuery?.Invoke(this, new CallbackQueryEventArgs { CallbackQuery = update.CallbackQuery });
                    }
                }
            });
        }

        public void StopReceiving()
        {
            receiving = false;
        }

        public Task SendTextMessageAsync(ChatId chatId, string text)
        {
            Console.WriteLine("sendMessage {0}: {1}", chatId, text);
            return Task.CompletedTask;
        }

        public Task SendPhotoAsync(ChatId chatId, InputOnlineFile photo, ParseMode parseMode = ParseMode.Html)
        {
            if (photo.Content == null)
                Console.WriteLine("sendPhoto {0}: {1}", chatId, photo.Url);
            else
            {
                MemoryStream bytes = new MemoryStream();
                photo.Content.CopyTo(bytes);
                Console.WriteLine("sendPhoto {0}: {1} ({2} bytes)", chatId, photo.FileName, bytes.Length);
            }
            return Task.CompletedTask;
        }

        public Task AnswerCallbackQueryAsync(string callbackQueryId, string text = null)
        {
            Console.WriteLine("answerCallbackQuery {0}: {1}", callbackQueryId, text);
            return Task.CompletedTask;
        }

        private class Update
        {
            public Message Message { get; set; }
            public CallbackQuery CallbackQuery { get; set; }
        }
    }
}

namespace Telegram.Bot.Args
{
    public class MessageEventArgs : EventArgs
    {
        public Message Message { get; set; }
    }

    public class CallbackQueryEventArgs : EventArgs
    {
        public CallbackQuery CallbackQuery { get; set; }
    }
}

namespace Telegram.Bot.Types
{
    public class User
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class Chat
    {
        public long Id { get; set; }
    }

    public class Message
    {
        public User From { get; set; }
        public Chat Chat { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Here the type is only Text or Unknown, so a sticker gives Unknown, unlike the real
        /// library, which reports Sticker and other kinds.
        /// </summary>
        public MessageType Type { get { return Text != null ? MessageType.Text : MessageType.Unknown; } }
    }

    public class CallbackQuery
    {
        public string Id { get; set; }
    }

    public class ChatId
    {
        private long id;

        public static implicit operator ChatId(long id)
        {
            return new ChatId { id = id };
        }

        public static implicit operator ChatId(Chat chat)
        {
            return chat.Id;
        }

        public override string ToString()
        {
            return id.ToString();
        }
    }
}

namespace Telegram.Bot.Types.Enums
{
    public enum MessageType
    {
        Unknown,
        Text
    }

    public enum ParseMode
    {
        Html
    }
}

namespace Telegram.Bot.Types.InputFiles
{
    public class InputOnlineFile
    {
        public InputOnlineFile(Stream content, string fileName)
        {
            Content = content;
            FileName = fileName;
        }

        public Stream Content { get; }
        public string FileName { get; }
        public string Url { get; private set; }

        public static implicit operator InputOnlineFile(string url)
        {
            return new InputOnlineFile(null, null) { Url = url };
        }
    }
}
