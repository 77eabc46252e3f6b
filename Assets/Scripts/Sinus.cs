// Sinus: a sine wave holder (BoardRenderer keeps an unused one).
public class Sinus
{
}
