/*
 * Maps known server error codes to user-facing messages held in a dictionary built by the
 * constructor; codes it does not know are passed through unchanged.
 */
using System.Collections.Generic;

namespace NorsaVio.Services.MessageConverter
{
    public class MessageConverter
    {
        private readonly Dictionary<string, string> _listMessagePairs;

        private MessageConverter()
        {
            _listMessagePairs = new Dictionary<string, string>();
            _listMessagePairs.Add("wrong version", "Данная версия приложения больше не поддерживается. Обновите приложение.");
            _listMessagePairs.Add("user not found", "Неверный логин или пароль.");
            _listMessagePairs.Add("wrong town", "Вы находитесь в другом городе. Можете перейти в текущий город.");
            _listMessagePairs.Add("teleport", "Процесс телепортации занял много времени, попробуйте авторизоваться позже.");
            _listMessagePairs.Add("need Mushroomer license", "Необходима лицензия грибника.");
            _listMessagePairs.Add("need Herbalist license", "Необходима лицензия травника.");
        }

        public string TryConvertMessage(string value)
        {
            // A null value makes TryGetValue throw ArgumentNullException, while an unknown code
            // comes back as the message itself.
            if (!_listMessagePairs.TryGetValue(value, out var result))
            {
                result = value;
            }
            
            return result;
        }
    }
}
