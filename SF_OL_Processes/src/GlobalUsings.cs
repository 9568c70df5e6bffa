global using Const = VELTEVIK.Types.Const;
global using Delegates = VELTEVIK.Types.Delegates;
