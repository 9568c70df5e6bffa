global using Const = VELTEVIK.Types.Const;
