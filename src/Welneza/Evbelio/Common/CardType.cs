/*
 * Kinds of card content, numbered from zero in declaration order.
 */
namespace Welneza.Evbelio.Common
{
  public enum CardType
  {
    Text,

    Markdown,

    Image,

    Pdf,

    Faq,

    Video,
    
    Animation
  }
}
