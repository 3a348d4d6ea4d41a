CREATE TABLE [Product] ([ProductID] INTEGER PRIMARY KEY, [Name] NVARCHAR(50), [Price] DECIMAL(12,2));
INSERT INTO [Product] ([Name], [Price]) VALUES
  ('钢笔', 12.5), ('笔记本', 8), ('台灯', 129.9), ('书包', 1005), ('雨伞', 45.6),
  ('水杯', 30), ('键盘', 200.55), ('显示器', 1899), ('椅子', 650.08), ('书桌', 12000);
