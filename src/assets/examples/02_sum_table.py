# 表の集計: 商品ごとの売上を合計して、多い順に並べます
sales = [("りんご", 120), ("みかん", 80), ("りんご", 200), ("ぶどう", 300)]

totals = {}
for name, amount in sales:
    totals[name] = totals.get(name, 0) + amount

for name, amount in sorted(totals.items(), key=lambda kv: kv[1], reverse=True):
    print(f"{name}: {amount} 円")
