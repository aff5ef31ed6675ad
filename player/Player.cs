public static class Player { public static void Main() { } }
