/*
 * Answers each callback query by its id, with no text.
 */
using Telegram.Bot.Args;

namespace Bot1
{
    partial class Program
    {
        private static void BotOnCallbackQueryReceived(object sender, CallbackQueryEventArgs e)
        {
            Bot.AnswerCallbackQueryAsync(e.CallbackQuery.Id);
        }
    }
}
