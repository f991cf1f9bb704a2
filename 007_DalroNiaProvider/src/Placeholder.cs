namespace DalroNia.Provider { public static class Placeholder {} }
